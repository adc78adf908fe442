/*
 * Tweens an Image's fill amount toward a value set through FillAmountValue, with ToggleValue as a
 * shortcut that picks 1 or 0.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PCUIDOTweenFillAmount : PCUIDOTweenCustomBase
{
    private float _FillAmountValue;

    public float FillAmountValue
    {
        get => _FillAmountValue;
        set
        {
            // This compares against both the image's current fill and the stored value. Setting the
            // same target again while a tween is running restarts it.
            if (ImageToAnimateFillAmount.fillAmount.Equals(value) && _FillAmountValue.Equals(value)) return;
            
            _FillAmountValue = value;
            // Each tween starts from the image's current fill, so a change mid-tween continues
            // from there.
            Animate();
        }
    }

    [SerializeField] private Image ImageToAnimateFillAmount = null;

    /// <summary>
    /// Animation length is AnimationTime from the base class, whatever the distance; 0.9 to 1 takes
    /// as long as 0 to 1.
    /// </summary>
    private void Animate()
    {
        var updateTween = DOTween.To(() => ImageToAnimateFillAmount.fillAmount, 
            x => ImageToAnimateFillAmount.fillAmount = x, FillAmountValue, AnimationTime);
        
        StartAnimation(updateTween);
    }
    
    private bool _ToggleValue;
    
    public bool ToggleValue
    {
        get => _ToggleValue;
        set
        {
            // Stored even when the fill already matches, in which case the FillAmountValue setter
            // does nothing.
            _ToggleValue = value;
            
            ToggleAnimation(_ToggleValue);
        }
    }
    
    public void ToggleAnimation(bool active)
    {
        if (active)
        {
            FillAmountValue = 1f;
            return;
        }
        
        FillAmountValue = 0f;
    }
}
