/*
 * Smoothly moves a Scrollbar's value: assigning ScrollbarValueToSet tweens from the current value
 * to the target over AnimationTime and hands the tween to StartAnimation.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PCUIDOTweenSmoothScroller : PCUIDOTweenCustomBase
{
    private float _CurrentScrollabrValue;
    private float _ScrollbarValueToSet;
    [SerializeField]
    private Scrollbar ScrollbarToAnimate;
    public float ScrollbarValueToSet
    {
        get
        {
            return _ScrollbarValueToSet;
        }
        set
        {
            // Skips only when both the scrollbar and the stored target already equal value
            // exactly; otherwise a new tween starts from wherever the scrollbar is.
            if(!ScrollbarToAnimate.value.Equals(value) || !_ScrollbarValueToSet.Equals(value))
            {
                _ScrollbarValueToSet = value;
                Animate();
            }
        }
    }
    private void Animate()
    {
        TweenerCore<float, float, FloatOptions> Tween = DOTween.To(() => ScrollbarToAnimate.value, x =>
        {
            _CurrentScrollabrValue = x;
            ScrollbarToAnimate.value = _CurrentScrollabrValue;
        }, ScrollbarValueToSet,AnimationTime);
        StartAnimation(Tween);
    }
}
