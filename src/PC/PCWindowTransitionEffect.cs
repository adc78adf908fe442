/*
 * Runs a masked window transition: the main RTS camera renders into MapViewRT until the end of the
 * frame, then the AnimatedMask animation plays while MaskCamera is active. ToggleWindowTransition
 * starts either direction, marks IsDuringAnimation and raises TransitionStartEvent. AnimationEnded
 * clears that flag, turns MaskCamera off as configured and raises TransitionEndEvent. MapViewRT
 * follows the screen size through the camera's resolution event, except during an animation.
 * OnDestroy restores its original size, resets the material and unsubscribes.
 */
using System;
using System.Collections;
using PC.WorldView;
using UnityEngine;

namespace PC
{
    public class PCWindowTransitionEffect : MonoBehaviour
    {
        public Material TransitionMaterial;
        public RenderTexture MapViewRT;
        public Animator AnimatedMask;
        public Camera MaskCamera;

        private RTS_Camera _MainCamera;
        private bool ToggledOff;
        private const string MaskAnimationId = "TransitionMaskAnimation";
        public event Action TransitionEndEvent;
        public event Action TransitionStartEvent;
        public bool IsDuringAnimation { get; private set; }
        public bool DisableCameraAlwaysOnAnimationEnd;
        
        public static PCWindowTransitionEffect Instance;
        /// <summary>
        /// Fetched from RTS_Camera.Instance whenever the cached reference is missing or destroyed.
        /// </summary>
        private RTS_Camera MainCamera
        {
            get
            {
                if (!_MainCamera)
                {
                    _MainCamera = RTS_Camera.Instance;
                }
                return _MainCamera;
            }
        }

        public bool IsChapterTextDOAnimInProcess;

        public void Awake()
        {
            ToggledOff = true;
            Instance = this;
            // Awake drops any handlers added before it runs.
            TransitionEndEvent = null;
            TransitionStartEvent = null;
            IsDuringAnimation = false;
            // Captured before the first resize, so OnDestroy can return the texture to its
            // original size.
            DefaultMapViewRTSize = new Vector2Int(MapViewRT.width, MapViewRT.height);
            UpdateRTSize();
        }
        
        public void Start()
        {
            MainCamera.ScreenResolutionChanged += UpdateRTSize;
        }
        
        private IEnumerator ChangeTargetCoroutine;
        /// <summary>
        /// Holds the mask speed while ChangeBackCameraTarget has the mask frozen, so an interrupted
        /// run can restore it.
        /// </summary>
        private float? FrozenMaskSpeed;
        private Vector2Int DefaultMapViewRTSize;
        
        private void UpdateRTSize()
        {
            // Resizing is skipped while a transition plays; a resolution change during one is
            // applied only at the next resolution event.
            if (IsDuringAnimation)
            {
                return;
            }

            
            // A created texture is released first because its width and height can only change
            // while it is released.
            if (MapViewRT.IsCreated())
            {
                MapViewRT.Release();
            }
            MapViewRT.width = Screen.width;
            MapViewRT.height = Screen.height;
        }
        
        /// <summary>
        /// Points the main camera at MapViewRT. A swap-back that is still running is stopped, and
        /// the mask speed it froze is restored before a new one starts.
        /// </summary>
        private void UpdateRenderTexture()
        {
            if (!MainCamera)
            {
                return;
            }
            
            MainCamera.GetThisCamera.targetTexture = MapViewRT;
            
            if (ChangeTargetCoroutine!=null)
            {
                StopCoroutine(ChangeTargetCoroutine);
                ChangeTargetCoroutine = null;
                if (FrozenMaskSpeed.HasValue)
                {
                    AnimatedMask.speed = FrozenMaskSpeed.Value;
                    FrozenMaskSpeed = null;
                }
            }

            StartCoroutine(ChangeTargetCoroutine = ChangeBackCameraTarget());
        }
        
        /// <summary>
        /// After the frame ends, the camera renders to the screen again; the mask is then held at
        /// speed 0 for four frames and restarted from time 0 at its previous speed.
        /// </summary>
        private IEnumerator ChangeBackCameraTarget()
        {
            yield return new WaitForEndOfFrame();
            MainCamera.GetThisCamera.targetTexture = null;
            float prevSpeed = AnimatedMask.speed;
            FrozenMaskSpeed = prevSpeed;
            AnimatedMask.speed = 0;
            for (int i = 0; i < 4; i++)
            {
                yield return null;
            }

            AnimatedMask.Play(MaskAnimationId, -1, 0f);
            AnimatedMask.speed = prevSpeed;
            FrozenMaskSpeed = null;
            ChangeTargetCoroutine = null;
        }

        
        /// <summary>
        /// Both directions run the same sequence and differ only in ToggledOff, which
        /// AnimationEnded reads.
        /// </summary>
        public void ToggleWindowTransition(bool toggle)
        {
            if (toggle)
            {
                WindowTransitionOn();
                return;
            }

            WindowTransitionOFF();
        }
        
        private void WindowTransitionOn()
        {
            ToggledOff = false;
            IsDuringAnimation = true;
            MaskCamera.gameObject.TrySetActive(true);
            UpdateRenderTexture();

            TransitionStartEvent?.Invoke();
            // The mask starts here and is restarted from 0 by ChangeBackCameraTarget four frames
            // after the current frame ends.
            AnimatedMask.Play(MaskAnimationId, -1, 0f);
        }

        private void WindowTransitionOFF()
        {
            ToggledOff = true;
            IsDuringAnimation = true;
            MaskCamera.gameObject.TrySetActive(true);
            UpdateRenderTexture();

            TransitionStartEvent?.Invoke();
            AnimatedMask.Play(MaskAnimationId, -1, 0f);
        }
        
        public void AnimationEnded()
        {
            // After a closing transition, the mask camera turns off at once; after an opening one,
            // it turns off only if DisableCameraAlwaysOnAnimationEnd is set, and then one frame
            // later.
            if (ToggledOff)
            {
                MaskCamera.gameObject.SetActive(false);
            }
            else if (DisableCameraAlwaysOnAnimationEnd)
            {
                StartCoroutine(DisableMaskCameraDelayed());
            }
            
            // IsDuringAnimation clears before the end handlers run, so they see the transition as
            // finished.
            IsDuringAnimation = false;
            TransitionEndEvent?.Invoke();
        }

        private IEnumerator DisableMaskCameraDelayed()
        {
            yield return null;
            MaskCamera.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (MapViewRT.IsCreated())
            {
                MapViewRT.Release();
            }
            MapViewRT.width = DefaultMapViewRTSize.x;
            MapViewRT.height = DefaultMapViewRTSize.y;

            // _Revert on TransitionMaterial is set back to 0.
            TransitionMaterial.SetFloat("_Revert", 0.0f);
            TransitionEndEvent = null;
            TransitionStartEvent = null;
            MainCamera.ScreenResolutionChanged -= UpdateRTSize;
        }
    }
}
