/*
 * Plays a single pulse. The target is reset to full alpha and unit scale, then
 * RectTransformToScale grows to ScaleToAnimate while the canvas group, or the image when there is
 * none, fades to transparent. A request made while the object is inactive is remembered and
 * replayed by OnEnable. The ExternalActivator property starts a pulse when set true and kills it
 * when set false. When the scale tween completes, the target is either hidden or the object
 * deactivated, depending on the serialized flags. OnDisable resets the activator and, by default,
 * kills the pulse.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PCUIDOTweenPulseAnimation : PCUIDOTweenCustomBase
{
    #region PrivateSerializedFields
        
        [SerializeField]
        private Image ImageToFade;
        
        [SerializeField]
        private CanvasGroup CanvasGroupToFade;
        
        [SerializeField]
        private RectTransform RectTransformToScale;
        
        [SerializeField]
        private float ScaleToAnimate;
        
        [SerializeField]
        private bool BeginAnimationOnEnable = false;
        
        [SerializeField]
        private bool DisableObjectAfterAnimationEnd = false;
        
        [SerializeField]
        private bool DelayedLoopAnimation = false;
        
        [SerializeField]
        private bool KillAnimationOnDisable = true;
    
    #endregion
        
    #region PrivateFields
        
        private Tween ScaleTween;
        
        private Tween FadeTween;

        private bool AnimationReadyToStartOnEnable = false;

        private bool _ExternalActivator;
        
    #endregion
    
    #region MonoBehaviour
    
        private void OnEnable()
        {
            // Starts when a request was deferred while inactive, or when BeginAnimationOnEnable
            // asks for a pulse on every enable. The deferred flag is cleared after the call, so it
            // fires once.
            if(AnimationReadyToStartOnEnable == false && BeginAnimationOnEnable == false) return;
            
            BeginPulseAnimation();
            AnimationReadyToStartOnEnable = false;
        }
        
        private void OnDisable()
        {
            // Cleared even when KillAnimationOnDisable is false, so setting ExternalActivator to
            // true after re-enabling starts a new pulse instead of being ignored as unchanged.
            _ExternalActivator = false;
            if(KillAnimationOnDisable == false) return;
            
            KillAnimation();
        }
        
    #endregion
        
    #region PrivateMethods

        /// <summary>
        /// Stops both tweens without completing them, so no OnComplete runs, and leaves whichever
        /// targets exist fully transparent.
        /// </summary>
        private void KillAnimation()
        {
            ScaleTween?.Kill();
            FadeTween?.Kill();
            
            if(ImageToFade !=null) ImageToFade.SetAlpha(0);
            if(CanvasGroupToFade !=null) CanvasGroupToFade.alpha = 0;
        }
        
    #endregion

    #region PublicMethods

        public bool ExternalActivator
        {
            get => _ExternalActivator;

            set
            {
                // Assigning the current value does nothing, so setting true again does not restart
                // a running pulse.
                if (value == _ExternalActivator) return;
                if (value)
                {
                    BeginPulseAnimation();
                }
                else
                {
                    KillAnimation();
                }
                _ExternalActivator = value;
            }
        }
        public void BeginPulseAnimation()
        {
            if(gameObject.activeInHierarchy == false)
            {
                // Tweens are not started on an inactive object; OnEnable picks up the request
                // instead.
                AnimationReadyToStartOnEnable = true;
                return;
            }
            
            // Resets to alpha 1 and scale 1 before building the tweens, so every pulse grows from
            // unit scale while fading from full opacity.
            ResetAnimation();
            
            ScaleTween?.Kill();
            FadeTween?.Kill();

            ScaleTween = RectTransformToScale.DOScale(ScaleToAnimate,AnimationTime);

            FadeTween = CanvasGroupToFade != null
                ? AnimateFade(CanvasGroupToFade,0)
                : AnimateFade(ImageToFade, 0);
            
            StartAnimationWithNoEvents(ScaleTween);
                    
            // Completion is hooked on the scale tween only. With DelayedLoopAnimation the target
            // is hidden but stays active; otherwise it is deactivated only when
            // DisableObjectAfterAnimationEnd is set, and left at its end state when neither flag
            // is set.
            if (DelayedLoopAnimation)
            {
                ScaleTween.OnComplete(HideAnimationCanvas);
            }
            else
            {
                if (DisableObjectAfterAnimationEnd)
                {
                    ScaleTween.OnComplete(DisableGameObject);
                }
            }
        }

        private void DisableGameObject()
        {
            gameObject.TrySetActive(false);
        }

        public void EndPulseAnimation()
        {
            ScaleTween?.Kill();
            FadeTween?.Kill();

            // Unlike KillAnimation, this also restores unit scale.
            HideAnimationCanvas();
        }

        private void ResetAnimation()
        {
            if(ImageToFade !=null) ImageToFade.SetAlpha(1);
            if(CanvasGroupToFade !=null) CanvasGroupToFade.alpha = 1;
            RectTransformToScale.localScale = Vector3.one;
        }
        
        private void HideAnimationCanvas()
        {
            if(ImageToFade !=null) ImageToFade.SetAlpha(0);
            if(CanvasGroupToFade !=null) CanvasGroupToFade.alpha = 0;
            RectTransformToScale.localScale = Vector3.one;
        }
        
        
        
        private Tween AnimateFade(Image imageToFade, float alphaToSet)
        {
            var fadeTween = imageToFade.DOFade(alphaToSet,AnimationTime);
            StartAnimationWithNoEvents(fadeTween);
            return fadeTween;
        }
        
        private Tween AnimateFade(CanvasGroup canvasGroup, float alphaToSet)
        {
            var fadeTween = DOTweenModuleUI.DOFade(canvasGroup,alphaToSet,AnimationTime);
            StartAnimationWithNoEvents(fadeTween);
            return fadeTween;
        }
        
    #endregion
    
}
