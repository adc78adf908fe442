/*
 * Tweens a RectTransform's local x toward XPositionToSet and keeps at most one tween alive by
 * killing the previous one before each start. The tween is also exposed so callers can chain or
 * kill it.
 */
using DG.Tweening;
using VM;
using UnityEngine;

public class PCUIDOTweenSmoothXTransition : PCUIDOTweenCustomBase
{
    private float _CurrentXPosition;
    private float _XPositionToSet;
    private Tween Tween;
    [SerializeField]
    private bool UseFromAnimation;
    [SerializeField]
    private float XPositionToTransitionFrom;
    [SerializeField]
    private RectTransform PositionToTransition;
    /// <summary>
    /// Jumps left by XPositionToTransitionFrom and tweens back: from x 100 with an offset of 30, it
    /// snaps to 70 and animates to 100.
    /// </summary>
    public void AnimateFrom()
    {
        Vector3 Position = PositionToTransition.localPosition;
        float Value = Position.x;
        float SetPosition = Value - XPositionToTransitionFrom;
        PositionToTransition.localPosition = new Vector3(SetPosition, Position.y, Position.z);
        XPositionToSet = Value;
    }

    public float XPositionToSet
    {
        get
        {
            return _XPositionToSet;
        }
        set
        {
            Vector3 Position = PositionToTransition.localPosition;
            // A playing tween is replaced even when x already matches, so a new target overrides
            // one still in flight.
            if (!Position.x.Equals(value) || (Tween != null && Tween.IsPlaying()))
            {
                _XPositionToSet = value;
                Animate();
            }
        }
    }

    private void Animate()
    {
        KillAnimation();
        Tween = DOTween.To(() => PositionToTransition.localPosition.x, x =>
        {
            _CurrentXPosition = x;
            PositionToTransition.localPosition = new Vector2(_CurrentXPosition, PositionToTransition.localPosition.y);
        }, XPositionToSet, AnimationTime);
        StartAnimation(Tween);
    }
    public Tween StartAnimationAndGetTween(int position)
    {
        // If the setter skips, this returns the earlier tween, or null if none was made.
        XPositionToSet = position;
        return Tween;
    }
    public Tween ProvideTween
    {
        get
        {
            return Tween;
        }
    }
    public void KillAnimation()
    {
        Tween?.Kill();
    }
}
