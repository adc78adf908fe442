/*
 * Slides an info panel between two positions with a PositionAnimator, showing at
 * ActivePanelPosition and hiding at DisabledPanelPosition, and raises EventHideSequenceFinished
 * when a hide ends.
 */
using DG.Tweening;
using UnityEngine;

public class PCUIDOTweenInfoPanelViewAnimator : PCUIDOTweenAnimatedPanelViewBase
{
    [SerializeField] private int ActivePanelPosition = -600;
    [SerializeField] private PCUIDOTweenSmoothXTransition PositionAnimator = null;
    [SerializeField] private int DisabledPanelPosition = 0;
    /// <summary>
    /// True while the last started slide was a hide, so an interrupted hide can still report its
    /// end.
    /// </summary>
    private bool IsHideTween = false;
    
    public override void BeginPanelShowAnimation()
    {
        var existingTween = PositionAnimator.ProvideTween;

        if (existingTween != null && existingTween.IsActive() && existingTween.IsPlaying())
        {
            existingTween.Kill();
            // A show cutting off a hide still raises hide-finished, so listeners never miss the
            // end of a hide.
            if (IsHideTween)
            {
                InvokeEventHideSequenceFinished();
            }
        }
        
        IsHideTween = false;
        // Clearing OnComplete means a finished show raises nothing.
        PositionAnimator.StartAnimationAndGetTween(ActivePanelPosition).OnComplete(null);
    }
    public override void BeginPanelHideAnimation()
    {
        var existingTween = PositionAnimator.ProvideTween;

        if (existingTween != null && existingTween.IsActive() && existingTween.IsPlaying())
        {
            // Killing a running show here raises no event.
            existingTween.Kill();
        }
        
        IsHideTween = true;
        PositionAnimator.StartAnimationAndGetTween(DisabledPanelPosition).OnComplete(InvokeEventHideSequenceFinished);
    }
    
    private void InvokeEventHideSequenceFinished()
    {
        EventHideSequenceFinished?.Invoke();
    }
}
