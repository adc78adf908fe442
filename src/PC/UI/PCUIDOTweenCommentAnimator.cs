/*
 * Moves a RectTransform vertically and fades a CanvasGroup at the same time, using the shared
 * tween settings from the base class. Fading out runs the movement with the start and completion
 * events; fading in runs it without them. The move and fade tweens are kept in fields, so a new
 * call kills the running one before starting its own.
 */
using DG.Tweening;
using UnityEngine;

namespace PC.UI
{
    /// <summary>
    /// setup to run dotween animations
    /// </summary>
    public class PCUIDOTweenCommentAnimator : PCUIDOTweenCustomBase
    {
        [SerializeField]
        private float AlphaValueToSet = 1;

        private float _CurrentYPosition;

        [SerializeField]
        private RectTransform PositionToTransition;

        [SerializeField]
        private CanvasGroup CanvasGroupToManipulate;

        private Tween TransitionTween;

        private Tween FadeTween;

        private void AnimateTransformWithFade(float yPositionToSet, bool active, bool callOnComplete)
        {
            TransitionTween?.Kill();

            // Tweens only the world-space y, writing the current x back on each step; assigning a
            // Vector2 to position sets z to 0.
            TransitionTween = DOTween.To(() => PositionToTransition.position.y, x =>
            {
                _CurrentYPosition = x;
                PositionToTransition.position = new Vector2(PositionToTransition.position.x, _CurrentYPosition);
            }, yPositionToSet, AnimationTime);

            // Only AnimateTransformAndFadeOut passes true here, so only the fade-out movement
            // raises EventOnStart and EventOnComplete.
            if (callOnComplete)
            {
                StartAnimation(TransitionTween);
            }
            else
            {
                StartAnimationWithNoEvents(TransitionTween);
            }

            if (active)
            {
                AnimateFadeIn();
            }
            else
            {
                AnimateFadeOut();
            }
        }

        public void AnimateTransformAndFadeOut(float yPositionToSet)
        {
            AnimateTransformWithFade(yPositionToSet, false, true);
        }

        public void AnimateTransformAndFadeIn(float yPositionToSet)
        {
            AnimateTransformWithFade(yPositionToSet, true, false);
        }

        private void AnimateFadeIn()
        {
            AnimateFade(AlphaValueToSet);
        }

        private void AnimateFadeOut()
        {
            AnimateFade(0);
        }

        private void AnimateFade(float alphaToSet)
        {
            // Killing first keeps two fades from driving alpha at once when calls overlap.
            FadeTween?.Kill();
            FadeTween = CanvasGroupToManipulate.DOFade(alphaToSet, AnimationTime);
            StartAnimationWithNoEvents(FadeTween);
        }
    }
}
