/*
 * Freezes the current frame into a texture and shows it as a blurred UI backdrop, either at once
 * or with a timed fade. CaptureScreenshot starts a coroutine. The coroutine turns any blur off,
 * waits for the end of the frame, takes a screen-sized screenshot and hands it to both
 * BackdropImage and TargetMaterial's main texture. Blur can be turned on only after a capture
 * exists. Turning it on switches the main camera off and the blur camera on, while the shader's
 * transition-progress float, written by both the instant path and the fade path, records how far
 * the blur is shown. Fades run through a FadeHandler that Awake builds from the injected defaults.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using PC.Utils;
using PC.WorldView;
using Zenject;

namespace PC.UI
{
    public class PCUIBackgroundBlurController : MonoBehaviour
    {
        /// <summary>
        /// Raised at the very start of RecordFrame, before the blur is switched off and before the
        /// frame is grabbed.
        /// </summary>
        public Action ScreenCaptureBeginEvent = null;

        [Inject]
        PCDefaults Defaults;

        [Inject]
        PCCoroutineManager CoroutineManager;

        public Texture CurrentCapture = null;
        public Camera BlurCamera;
        public RawImage BackdropImage;

        /// <summary>
        /// Gates both activation methods: turning the blur on is refused with a warning until a
        /// capture has been stored.
        /// </summary>
        public bool HaveShot => CurrentCapture != null;

        [SerializeField] private Material BlurMaterial;
        /// <summary>
        /// When this is left unassigned, Awake gives this component its own copy of BlurMaterial.
        /// </summary>
        [SerializeField] public Material TargetMaterial;
        private FadeHandler FadeHandler;
        private Camera MainCamera;

        public void Awake()
        {
            if (TargetMaterial == null)
            {
                // To make the UI blur panels independent, they have their own separate
                // material instances. This is needed because otherwise the same texture
                // would be used and cause unwanted side effects!
                TargetMaterial = Instantiate(BlurMaterial);
                // The blur camera's render target becomes the secondary texture, next to the
                // screenshot that RecordFrame binds as the main texture.
                TargetMaterial.SetTexture(ShaderPropertyIDs.SecondaryTexture, BlurCamera.targetTexture, RenderTextureSubElement.Default);
            }
            FadeHandler = new FadeHandler();
            // The 0 and 1 bounds match the transition-progress values that
            // SetInstantBlurActivation writes for off and on.
            FadeHandler.Initialize(
                Defaults.BlurVisualDefinition.ScreenshotBlurFadeInDuration,
                0.0f,
                1.0f);

            // As a workaround for the first activation being, for some reason,
            // very slow, just trigger it during the game load...
            CoroutineManager.DelayedCall(1f, () =>
            {
                // Falls back to Camera.main when no RTS_Camera instance exists.
                // SetInstantBlurActivation needs MainCamera, so it depends on this delayed call
                // having run.
                MainCamera = RTS_Camera.Instance ? RTS_Camera.Instance.GetThisCamera : Camera.main;

                if (BlurCamera && BlurCamera.gameObject)
                {
                    // Switching on and straight back off leaves the blur camera inactive, as it
                    // was.
                    BlurCamera.gameObject.SetActive(true);
                    BlurCamera.gameObject.SetActive(false);
                }
            });
        }

        public void CaptureScreenshot(Action onEndAction)
        {
            StartCoroutine(RecordFrame(onEndAction));
        }

        private System.Collections.IEnumerator RecordFrame(Action onEndAction)
        {
            this.ScreenCaptureBeginEvent?.Invoke();
            // Blur is switched off and the coroutine waits for the end of the frame, so the
            // screenshot holds the fully rendered frame without the blur on top.
            SetInstantBlurActivation(false);
            yield return new WaitForEndOfFrame();

            CurrentCapture = PCScreenshotManager.CaptureScreenshot(Screen.width, Screen.height);
            BackdropImage.texture = CurrentCapture;

            TargetMaterial.SetTexture(ShaderPropertyIDs.MainTexture, CurrentCapture);

            // Runs only after both textures are set, so a caller can safely activate the blur from
            // this callback.
            onEndAction?.Invoke();
        }

        public void SetInstantBlurActivation(bool activationToggle)
        {
            // Only switching on is guarded; switching off always goes ahead.
            if (activationToggle && !HaveShot)
            {
                Debug.LogWarning("[SetInstantBlurActivation] Can't activate Blur effect. Try capture screenshot first!");
                return;
            }

            // Stops a running fade so that its step callbacks cannot overwrite the progress value
            // set below.
            FadeHandler?.CancelAllFades();

            MainCamera.enabled = !activationToggle;
            BlurCamera.gameObject.SetActive(activationToggle);
            TargetMaterial.SetFloat(ShaderPropertyIDs.TransitionProgress, activationToggle ? 1.0f : 0.0f);
        }

        public void SetFadeBlurActivation(bool activationState)
        {
            if (activationState && !HaveShot)
            {
                Debug.LogWarning("[SetFadeBlurActivation] Can't activate Blur effect. Try capture screenshot first!");
                return;
            }

            if (FadeHandler == null)
            {
                return;
            }

            FadeHandler?.CancelAllFades();

            // The current shader progress decides whether a fade is needed or only the end state
            // must be applied.
            var transitionValue = TargetMaterial.GetFloat(ShaderPropertyIDs.TransitionProgress);

            if (activationState)
            {
                // Any value off the target starts a fade-in. For example, a progress of 0.4 left
                // by an interrupted fade-out fades in from the start callback's 0.
                if (transitionValue != FadeHandler.GetTargetValue())
                {
                    BlurFadeIn();
                    return;
                }
            }
            else
            {
                // At 0 nothing is visible, so no fade-out is started; the instant call below
                // switches the cameras back instead.
                if (transitionValue > 0.0f)
                {
                    BlurFadeOut();
                    return;
                }
            }

            // Reached when the progress is already at the requested end; this applies the matching
            // camera states and the exact progress value.
            SetInstantBlurActivation(activationState);
        }

        private void BlurFadeIn()
        {
            // The start callback resets progress to 0 and turns the blur camera on. The step
            // callback drives the progress. The end callback turns the camera off again and leaves
            // the progress at the last step value.
            FadeHandler.FadeIn(
                () => 
                {
                    //on start
                    TargetMaterial.SetFloat(ShaderPropertyIDs.TransitionProgress, 0f);
                    BlurCamera.gameObject.SetActive(true);
                },
                (value) => 
                {
                    //on step
                    TargetMaterial.SetFloat(ShaderPropertyIDs.TransitionProgress, value);
                },
                () => 
                {
                    //on end
                    BlurCamera.gameObject.SetActive(false);
                }
            );
        }

        private void BlurFadeOut()
        {
            //no need to use on begin action because camera should already be off and the blur visible for this to work
            BlurCamera.gameObject.SetActive(false);

            // Each step writes the faded value. The end callback pins progress at exactly 0.
            FadeHandler.FadeOut(
                (value) =>
                {
                    //on step
                    TargetMaterial.SetFloat(ShaderPropertyIDs.TransitionProgress, value);
                },
                () =>
                {
                    //on end
                    TargetMaterial.SetFloat(ShaderPropertyIDs.TransitionProgress, 0f);
                }
            );
        }

        private void OnDestroy()
        {
            if (FadeHandler != null)
            {
                // Pending fades are stopped before the handler is dropped, so their callbacks do
                // not run after this object is destroyed.
                FadeHandler.CancelAllFades();
                FadeHandler = null;
            }
        }
    }
}
