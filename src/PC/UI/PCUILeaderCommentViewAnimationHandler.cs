/*
 * Slides a leader comment panel in from a disabled anchor to an enabled anchor and then pulses the
 * glow of its border. On enable, any earlier tweens are cancelled and the panel is snapped back to
 * the disabled x. A 2 second move then starts, and after 10 seconds the glow loop begins. The loop
 * is a fade to 0.25 alpha followed by a fade to 0. Each fade's completion callback starts the next
 * fade, and the loop ends at the next callback once animationStopped is set. Every tween ignores
 * time scale, so it still runs while the game is paused.
 */
using UnityEngine;

namespace PC.UI
{
    public class PCUILeaderCommentViewAnimationHandler : MonoBehaviour
    {//This class that handles the animation for the glow of borders for the leader comment view
        [SerializeField] private GameObject ObjectToAnimate;
        [SerializeField] private CanvasGroup ObjectToAnimateGlow;
        [SerializeField] private RectTransform DisabledPositionPoint;
        [SerializeField] private RectTransform EnabledPositionPoint;

        /// <summary>
        /// LeanTween ids of the tweens and delayed call now running; -1 means none, and only a
        /// positive id is passed to LeanTween.cancel.
        /// </summary>
        private int AnimationLt_Id = -1;
        private int AnimationLt_Id2 = -1;
        private int AnimationLt_Id3 = -1;
        private int DelayedCall_Id = -1;
        private bool animationStopped = false;

        void OnEnable()
        {
            CleanUpAnimationAndResetObjects();
            AnimationLt_Id3 = LeanTween.moveX(ObjectToAnimate, EnabledPositionPoint.transform.position.x, 2.0f).setIgnoreTimeScale(true).id;
            // This must come after CleanUpAnimationAndResetObjects, because StopGlowAnimation
            // inside it sets animationStopped to true, which would stop the glow loop at its first
            // step.
            animationStopped = false;
            DelayedCall_Id = LeanTween.delayedCall(10.0f, RepeatAnimation).setIgnoreTimeScale(true).id;
        }

        private void OnDisable()
        {
            animationStopped = true;
        }
        private void CleanUpAnimationAndResetObjects()
        {
            if (AnimationLt_Id3 > 0)
                LeanTween.cancel(AnimationLt_Id3);
            AnimationLt_Id3 = -1;
            // Only x is reset; y is kept, and the two-argument Vector3 constructor sets z to 0.
            ObjectToAnimate.transform.position = new Vector3(DisabledPositionPoint.transform.position.x, ObjectToAnimate.transform.position.y);
            StopGlowAnimation();
        }

        private void RepeatAnimation()
        {
            if (animationStopped)
                return;

            // The fade in takes 1 second and its completion calls AnimateFade, which fades out
            // over 1 second and calls back here, so one cycle lasts 2 seconds.
            AnimationLt_Id = LeanTween.alphaCanvas(ObjectToAnimateGlow, 0.25f, 1).setIgnoreTimeScale(true).setOnComplete(AnimateFade).id;
        }

        private void AnimateFade()
        {
            if (animationStopped)
                return;
            AnimationLt_Id2 = LeanTween.alphaCanvas(ObjectToAnimateGlow, 0, 1).setIgnoreTimeScale(true).setOnComplete(RepeatAnimation).id;
        }
        public void StopGlowAnimation()
        {
            if (AnimationLt_Id > 0)
                LeanTween.cancel(AnimationLt_Id);
            if (AnimationLt_Id2 > 0)
                LeanTween.cancel(AnimationLt_Id2);
            if (DelayedCall_Id > 0)
                LeanTween.cancel(DelayedCall_Id);

            ObjectToAnimateGlow.alpha = 0;
            AnimationLt_Id = -1;
            AnimationLt_Id2 = -1;
            DelayedCall_Id = -1;
            animationStopped = true;
        }
    }
}
