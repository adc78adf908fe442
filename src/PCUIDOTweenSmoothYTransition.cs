/*
 * Tweens a RectTransform's local y toward YPositionToSet, killing any earlier tween first.
 * AnimateToRelative moves to the current y minus a serialized offset. AnimateFrom starts from an
 * offset position and returns to the current one.
 */
using DG.Tweening;
using VM;
using UnityEngine;

public class PCUIDOTweenSmoothYTransition : PCUIDOTweenCustomBase
{
    private float _CurrentYPosition;
    private float _YPositionToSet;
    private Tween TransitionTween;
    [SerializeField]
    private float YPositionToTransition;
    [SerializeField]
    private bool UseFromAnimation;
    [SerializeField]
    private float YPositionToTransitionFrom;
    [SerializeField]
    private RectTransform PositionToTransition;
    public void AnimateToRelative()
    {
        RelativeLocalPositionSet(YPositionToTransition);
    }
    public void AnimateFrom()
    {
        RelativeLocalPositionSet(YPositionToTransitionFrom, true);
    }
    /// <summary>
    /// Subtracts offset from the current y. With y 50 and offset 20, the relative move tweens to
    /// 30, while animateFrom snaps to 30 and tweens back to 50.
    /// </summary>
    private void RelativeLocalPositionSet(float offset, bool animateFrom = false)
    {
        Vector3 Position = PositionToTransition.localPosition;
        float Value = Position.y;
        float SetPosition = Value - offset;
        if (animateFrom)
        {
            PositionToTransition.localPosition = new Vector3(Position.x, SetPosition, Position.z);
            YPositionToSet = Value;
        }
        else
        {
            YPositionToSet = SetPosition;
        }
    }
    public float YPositionToSet
    {
        get
        {
            return _YPositionToSet;
        }
        set
        {
            Vector3 Position = PositionToTransition.localPosition;
            // A playing tween is replaced even when y already equals value; otherwise an unchanged
            // y starts nothing.
            if (!Position.y.Equals(value) || (TransitionTween != null && TransitionTween.IsPlaying()))
            {
                _YPositionToSet = value;
                Animate();
            }
        }
    }

    private void Animate()
    {
        // Killing first stops the old tween from writing y alongside the new one.
        TransitionTween?.Kill();
        TransitionTween = DOTween.To(() => PositionToTransition.localPosition.y, x =>
        {
            _CurrentYPosition = x;
            PositionToTransition.localPosition = new Vector2(PositionToTransition.localPosition.x, _CurrentYPosition);
        }, YPositionToSet, AnimationTime);
        StartAnimation(TransitionTween);
    }
    public void KillAnimation()
    {
        TransitionTween?.Kill();
    }
}
