/*
 * Slides a panel container along one axis while fading its canvas group, to show or hide it. On
 * show, both running tweens are killed, alpha is zeroed, and the container jumps to a start
 * position. That start is the anchor's position shifted by StartToTargetPositionDifference: down
 * on y when vertical, right on x otherwise. From there it moves back to the anchor's coordinate
 * while fading up to AlphaValueToSet. On hide, it moves from where it is now to that offset
 * position while fading to 0, and raises EventHideSequenceFinished when the slide finishes.
 * TransitionTween and FadeTween are shared between both paths, so each call stops the previous
 * pair before starting its own.
 */
using DG.Tweening;
using UnityEngine;

public class PCUIDOTweenPanelViewAnimator : PCUIDOTweenAnimatedPanelViewBase
{
    #region PrivateSerializedFields
    
        [SerializeField]
        private RectTransform PanelContainer;
        
        [SerializeField]
        private CanvasGroup PanelCanvasGroup;
        
        [SerializeField]
        private RectTransform PanelContainerAnchor;
        
        [SerializeField]
        private float AlphaValueToSet = 1.0f;

        [SerializeField]
        private float StartToTargetPositionDifference = 100;
        
        [SerializeField]
        private bool VerticalPanelAnimation;
    
    #endregion

    #region PrivateFields

        private Tween TransitionTween;
        
        private Tween FadeTween;

        /// <summary>
        /// Recomputed from the anchor's current localPosition on every read, so the show start and
        /// the hide target follow the anchor if it moves. Example: anchor at (0, 200, 0) with
        /// difference 100 gives (0, 100, 0) when vertical and (100, 200, 0) when horizontal.
        /// </summary>
        private Vector3 PanelStartingPosition => GetStartingPositionAxis(PanelContainerAnchor);
    
    #endregion

    #region PrivateMethods

        /// <summary>
        /// Offsets only one axis of the given transform: y is lowered by the difference for
        /// vertical animation, otherwise x is raised by it, and the other components are copied
        /// unchanged.
        /// </summary>
        private Vector3 GetStartingPositionAxis(RectTransform targetPosition)
        {
            Vector3 localPosition = targetPosition.localPosition;

            if (VerticalPanelAnimation)
            {
                return new Vector3(localPosition.x, localPosition.y - StartToTargetPositionDifference, localPosition.z);
            }
            return new Vector3(localPosition.x + StartToTargetPositionDifference, localPosition.y, localPosition.z);
        }
        
        
        public override void BeginPanelShowAnimation()
        {
            // Killing first stops a show that interrupts a hide from leaving two tweens writing
            // the same position and alpha. A killed hide tween never reaches its OnComplete, so
            // EventHideSequenceFinished is not raised for it.
            TransitionTween?.Kill();
            FadeTween?.Kill();
            PanelCanvasGroup.alpha = 0;

            Vector3 containerAnchorPosition = PanelContainerAnchor.localPosition;
            
            // Tweens from the offset start back to the anchor's own coordinate on the animated
            // axis; manipulateX is true for horizontal animation. Example, vertical with anchor y
            // 200 and difference 100: the container jumps to y 100 and moves up to y 200.
            TransitionTween = AnimateTransformWithFadeIn(PanelStartingPosition, PanelContainer, PanelCanvasGroup, VerticalPanelAnimation ? containerAnchorPosition.y : containerAnchorPosition.x,VerticalPanelAnimation == false);
        }
        
        public override void BeginPanelHideAnimation()
        {
            TransitionTween?.Kill();
            FadeTween?.Kill();
            
            // Starts from wherever the container currently is, so a hide begun mid-show continues
            // from the partial position. The finish event hangs on the slide tween, not the fade.
            TransitionTween = AnimateTransformWithFadeOut(PanelContainer, PanelCanvasGroup, VerticalPanelAnimation ? PanelStartingPosition.y : PanelStartingPosition.x,VerticalPanelAnimation == false)
                .OnComplete(ExecuteHideSequenceFinished);
        }
        
        private Tween AnimateTransformWithFadeIn(Vector3 startPosition, RectTransform positionToTransition, CanvasGroup groupToFade, float positionToSet, bool manipulateX = false,float additionalDelay = 0)
        {
            Vector3 currentPosition = positionToTransition.localPosition;
            // Only the animated axis is snapped to the start value; the other components keep the
            // container's current values.
            positionToTransition.localPosition = manipulateX ? new Vector3(startPosition.x,currentPosition.y,currentPosition.z) : new Vector3(currentPosition.x,startPosition.y,currentPosition.z);
            
            Tween transitionTween = AnimateTransition(positionToTransition, groupToFade, positionToSet, manipulateX,additionalDelay);
            // The fade goes into the shared FadeTween field so the next show or hide can kill it;
            // only the slide tween is returned to the caller.
            FadeTween = AnimateFadeIn(groupToFade).SetDelay(additionalDelay);
            return transitionTween;
        }

        private Tween AnimateTransformWithFadeOut(RectTransform positionToTransition, CanvasGroup groupToFade,float positionToSet, bool manipulateX = false, float additionalDelay = 0)
        {
            Tween transitionTween = AnimateTransition(positionToTransition, groupToFade, positionToSet, manipulateX, additionalDelay);
            
            FadeTween = AnimateFadeOut(groupToFade).SetDelay(additionalDelay);
            return transitionTween;
        }
        
        private Tween AnimateTransition(RectTransform positionToTransition, CanvasGroup groupToFade, float positionToSet, bool manipulateX = false, float additionalDelay = 0)
        {
            Tween transitionTween;
            
            // Each branch reads the current coordinate as the tween's start and writes through a
            // Vector2. The setter keeps the other in-plane coordinate, but the Vector2-to-Vector3
            // conversion sets localPosition.z to 0.
            if (manipulateX == false)
            {
                float currentYPosition;
                transitionTween = DOTween.To(
                    () => positionToTransition.localPosition.y,
                    x => { 
                        currentYPosition = x;
                        positionToTransition.localPosition = new Vector2(positionToTransition.localPosition.x, currentYPosition); }, 
                    positionToSet, AnimationTime);
            }
            else
            {
                float currentXPosition;
                transitionTween = DOTween.To(
                    () => positionToTransition.localPosition.x,
                    x => { 
                        currentXPosition = x;
                        positionToTransition.localPosition = new Vector2(currentXPosition,positionToTransition.localPosition.y); }, 
                    positionToSet, AnimationTime);
            }

            StartAnimationWithNoEvents(transitionTween);
            transitionTween.SetDelay(additionalDelay);
            
            return transitionTween;
        }

        private Tween AnimateFadeIn(CanvasGroup groupToFade)
        {
            // Alpha is forced to 0 so the fade always runs from fully transparent up to
            // AlphaValueToSet, even after a hide that was interrupted part-way.
            groupToFade.alpha = 0f;
            return AnimateFade(groupToFade,AlphaValueToSet);
        }
        
        private Tween AnimateFadeOut(CanvasGroup groupToFade)
        {
            return AnimateFade(groupToFade,0f);
        }
        
        private Tween AnimateFade(CanvasGroup groupToFade, float alphaToSet)
        {
            var fadeTween = groupToFade.DOFade(alphaToSet,AnimationTime);
            StartAnimationWithNoEvents(fadeTween);
            return fadeTween;
        }
        
        private void ExecuteHideSequenceFinished()
        {
            // Runs only as the hide slide tween's OnComplete; the null-conditional skips the call
            // when nothing is subscribed.
            EventHideSequenceFinished?.Invoke();
        }
    #endregion
}
