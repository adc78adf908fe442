/*
 * Slides a panel horizontally between a hidden and a shown anchored position with LeanTween,
 * ignoring time scale. Positions are read once at injection: the starting anchored position is the
 * hidden one, and the shown one is offset by the panel width. TryRollIn and TryRollOut start
 * tweens and track progress in AnimationState; completion callbacks move it to shown or hidden,
 * and finishing a hide also calls Hide on the view.
 */
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIAnimatedView : MonoBehaviour
    {
        private enum EAnimationState
        {
            EAnimating,
            EHiding,
            EShowing,
            EShown,
            EHidden,
        }

        [SerializeField] private bool LeftSide = false;
        [SerializeField] private PCUIView AnimatedView = default;
        [SerializeField] private RectTransform ContainerToAnimate = default;
        
        /// <summary>
        /// Starts in a state that is neither shown nor hidden, so the first roll in or out is never
        /// skipped.
        /// </summary>
        private EAnimationState AnimationState = EAnimationState.EAnimating;
        private PCUICommonVisualDefinition VisualDefinition;
        
        private Vector2 ShownPosition;
        private Vector2 HiddenPosition;
        private Vector2 CurrentPosition;

        private LTDescr Animation;

        [Inject]
        private void Initialize(PCUICommonVisualDefinition visualDefinition)
        {
            VisualDefinition = visualDefinition;

            if (!ContainerToAnimate)
            {
                ContainerToAnimate = AnimatedView.transform as RectTransform;
                TryRollOut();
            }

            var initialPosition = ContainerToAnimate.anchoredPosition;
            HiddenPosition = new Vector2(initialPosition.x, initialPosition.y);
            var size = ContainerToAnimate.sizeDelta;
            // Example: x 0 and width 300 give a shown x of 300 when LeftSide is set, otherwise
            // -300; y stays the same.
            ShownPosition = new Vector2(LeftSide ? (initialPosition.x + size.x) : (initialPosition.x - size.x), initialPosition.y);
        }

        private void UpdatePosition(float position)
        {
            CurrentPosition = new Vector2(position, ContainerToAnimate.anchoredPosition.y);
            ContainerToAnimate.anchoredPosition = CurrentPosition;
        }

        private void FinishHideAnimation()
        {
            AnimationState = EAnimationState.EHidden;
            AnimatedView.Hide();
        }

        private void FinishShowAnimation()
        {
            AnimationState = EAnimationState.EShown;
        }
        
        public void TryRollIn(bool forceShow = true)
        {
            if (AnimationState == EAnimationState.EShowing || AnimationState == EAnimationState.EShown)
                return;

            // An unfinished hide is cut short and finished, which hides the view; the new tween
            // still starts at HiddenPosition.x rather than where the hide stopped.
            if (Animation != null && AnimationState == EAnimationState.EHiding)
            {
                LeanTween.cancel(Animation.id);
                FinishHideAnimation();
            }
            
            AnimationState = EAnimationState.EShowing;
            
            if(forceShow)
                AnimatedView.Show();
            
            Animation = LeanTween.value(
                    HiddenPosition.x,
                    ShownPosition.x,
                    VisualDefinition.ShowHideAnimationSpeed)
                .setIgnoreTimeScale(true)
                .setOnComplete(FinishShowAnimation)
                .setOnUpdate(UpdatePosition);
        }
        
        public void TryRollOut()
        {
            // A hidden or hiding state only blocks the roll out while the view is not shown, so a
            // view shown from elsewhere is rolled out again.
            if (AnimationState == EAnimationState.EHiding || AnimationState == EAnimationState.EHidden)
            {
                if (!AnimatedView.IsShown)
                    return;
            }
            
            if (Animation != null && AnimationState == EAnimationState.EShowing)
            {
                LeanTween.cancel(Animation.id);
                FinishShowAnimation();
            }
            
            AnimationState = EAnimationState.EHiding;
            // The tween always starts from the shown x, even after an interrupted show.
            var initialPosition = ShownPosition.x;
            
            Animation = LeanTween.value(
                    initialPosition,
                    HiddenPosition.x,
                    VisualDefinition.ShowHideAnimationSpeed)
                .setIgnoreTimeScale(true)
                .setOnComplete(FinishHideAnimation)
                .setOnUpdate(UpdatePosition);
        }

        public void ForceStateToHide()
        {
            // Only changes the state: no tween is cancelled and the view is not hidden, so a later
            // TryRollOut still runs if the view is shown.
            AnimationState = EAnimationState.EHidden;
        }
    }
}
