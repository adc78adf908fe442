/*
 * Shows a RawImage with a blurred capture of the screen while this object is enabled, driven by
 * the blur controller. OnEnable asks the controller for a screenshot and, once it arrives, turns
 * the blur on and shows the image; OnDisable hides it and turns blur off at once. A screen
 * resolution change while shown triggers a fresh capture.
 */
using PC.WorldView;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Must be used together with <see cref="PCUIBackgroundBlurController"/>
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class PCUIBlurOverlayActivator : MonoBehaviour
    {
        [Inject] private PCUIBackgroundBlurController BackgroundBlurController;
        [Inject] private IUIController UIController;
        
        public RawImage RawImage;
        public bool WithFade;
        public RTS_Camera _MainCamera;
        /// <summary>
        /// Falls back to RTS_Camera.Instance when no camera was assigned, and keeps that result.
        /// </summary>
        private RTS_Camera MainCamera
        {
            get
            {
                if (!_MainCamera) _MainCamera = RTS_Camera.Instance;

                return _MainCamera;
            }
        }

        public void Awake()
        {
            RawImage.enabled = false;
            
            if (WithFade)
            {
                RawImage.texture = null;
                // In fade mode the image draws through the controller's material instead of a
                // texture.
                RawImage.material = BackgroundBlurController.TargetMaterial;
            }
        }


        public void Start()
        {
            // OnEnable runs before Start, so the first capture happens before this subscription
            // exists.
            MainCamera.ScreenResolutionChanged += OnResolutionChanged;
        }


        public void OnEnable()
        {
            CaptureScreen();
        }


        private void CaptureScreen()
        {
            BackgroundBlurController.CaptureScreenshot(() =>
            {
                if (WithFade)
                {
                    BackgroundBlurController.SetFadeBlurActivation(true);
                }
                else
                {
                    BackgroundBlurController.SetInstantBlurActivation(true);
                }
                
                RawImage.enabled = true;
            });
        }


        private void OnDisable()
        {
            RawImage.enabled = false;
            
            BackgroundBlurController.SetInstantBlurActivation(false);
        }


        private void OnResolutionChanged()
        {
            if (!RawImage.enabled)
                return;
            
            RawImage.enabled = false;
            BackgroundBlurController.CaptureScreenshot(() =>
            {
                RawImage.enabled = true;
                // A recapture always turns blur on instantly, even when WithFade is set.
                BackgroundBlurController.SetInstantBlurActivation(true);
            });
        }


        private void OnDestroy()
        {
            MainCamera.ScreenResolutionChanged -= OnResolutionChanged;
        }
    }
}
