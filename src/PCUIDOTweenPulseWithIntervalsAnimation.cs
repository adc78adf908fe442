/*
 * Runs an endless pulse with a pause before each beat. One sequence holds a scale tween and a
 * fade-out of the canvas group, both inserted at IntervalDelay. Every loop waits, then plays both
 * together, and at each loop's end the target is reset to transparent at unit scale. Starting
 * while inactive is deferred to OnEnable, and OnDisable kills the sequence unless told not to. The
 * toggle handler runs the pulse while the toggle is off.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PCUIDOTweenPulseWithIntervalsAnimation : PCUIDOTweenCustomBase
{
    #region PrivateSerializedFields
        
        [SerializeField] private CanvasGroup CanvasGroupToFade;
        
        [SerializeField] private RectTransform RectTransformToScale;
        
        [SerializeField] private float ScaleToAnimate;
        
        [SerializeField] private bool BeginAnimationOnEnable = false;
        
        [SerializeField] private float IntervalDelay;
        
        [SerializeField] private Toggle ToggleToAnimate;
        
        [SerializeField] private bool KillAnimationOnDisable = true;
        
    #endregion
        
    #region PrivateFields
        
        private Sequence TweenSequence;
        
        private bool AnimationReadyToStartOnEnable = false;
        
    #endregion
    
    #region MonoBehaviour
    
        private void OnEnable()
        {
            if(AnimationReadyToStartOnEnable == false && BeginAnimationOnEnable == false) return;
            
            BeginPulseAnimation();
            AnimationReadyToStartOnEnable = false;
        }
        
        private void OnDisable()
        {
            if(KillAnimationOnDisable == false) return;
            
            KillAnimation();
        }
        
    #endregion
        
    #region PrivateMethods

        private void KillAnimation()
        {
            if(CanvasGroupToFade !=null) CanvasGroupToFade.alpha = 0;
            
            TweenSequence?.Kill();
        }
        
    #endregion

    #region PublicMethods

        public void BeginPulseAnimation()
        {
            if(gameObject.activeInHierarchy == false)
            {
                AnimationReadyToStartOnEnable = true;
                return;
            }
            
            ResetAnimation();

            TweenSequence?.Kill();

            Tween scaleTween = RectTransformToScale.DOScale(ScaleToAnimate,AnimationTime);
            Tween fadeTween = CanvasGroupToFade.DOFade(0f,AnimationTime); 
            
            // SetLoops(-1) repeats without end. Example: IntervalDelay 2 and AnimationTime 0.5
            // give a 2.5-second loop, idle for 2 seconds and pulsing in the last half second.
            TweenSequence = DOTween.Sequence().SetUpdate(IgnoreTimeScale).SetLoops(-1);

            TweenSequence.Insert(IntervalDelay, scaleTween);
            TweenSequence.Insert(IntervalDelay, fadeTween);

            // Runs at the end of every loop, leaving the target transparent at unit scale.
            TweenSequence.OnStepComplete(HideAnimationCanvas);

            TweenSequence.Play();
        }
        
        public void EndPulseAnimation()
        {
            TweenSequence?.Kill();

            HideAnimationCanvas();
        }

        private void ResetAnimation()
        {
            if(CanvasGroupToFade !=null) CanvasGroupToFade.alpha = 1;
            RectTransformToScale.localScale = Vector3.one;
        }
        
        private void HideAnimationCanvas()
        {
            if(CanvasGroupToFade !=null) CanvasGroupToFade.alpha = 0;
            RectTransformToScale.localScale = Vector3.one;
        }
        
        /// <summary>
        /// Pulses while the toggle is off; turning it on stops the sequence and hides the target.
        /// </summary>
        public void OnToggleValueChanged(bool active)
        {
            if (!active)
            {
                BeginPulseAnimation();
            }
            else
            {
                EndPulseAnimation();
            }
        }
        
    #endregion
    
}
