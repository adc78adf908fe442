/*
 * Smoothly changes a RectTransform's height: assigning ValueToSet starts a DOTween float tween
 * from the current rect height to the target over AnimationTime. Each step writes into sizeDelta.y
 * while keeping sizeDelta.x, and the tween is passed to the base StartAnimation.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using UnityEngine;

public class PCUIDOTweenSmoothHeightTransition : PCUIDOTweenCustomBase
{
    private float _CurrentValue;
    private float _ValueToSet;
    [SerializeField]
    private RectTransform RectTransformToAnimate;
    public float ValueToSet
    {
        get
        {
            return _ValueToSet;
        }
        set
        {
            Rect rect = RectTransformToAnimate.rect;
            // Targets within 0.001 of the current height are ignored, and the stored target stays
            // unchanged.
            if (Math.Abs(rect.height - value) > .001)
            {
                _ValueToSet = value;
                Animate();
            }
        }
    }

    public void SetAnimationTime(float time)
    {
        AnimationTime = time;
    }

    private void Animate()
    {
        TweenerCore<float, float, FloatOptions> Tween = DOTween.To(() => RectTransformToAnimate.rect.height, x =>
        {
            _CurrentValue = x;
            RectTransformToAnimate.sizeDelta = new Vector2(RectTransformToAnimate.sizeDelta.x, _CurrentValue);
        },ValueToSet,AnimationTime);
        StartAnimation(Tween);
    }
}
