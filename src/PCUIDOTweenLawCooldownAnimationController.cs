/*
 * Animates a law's cooldown bar for instant laws. StartCooldownAnimation fills it from 0 to 1,
 * then reveals the days-left labels and drains the bar to 1 - 1/(2 × LawDurationInDaysFloat).
 * SetCooldownStatic sets the fill directly without tweening.
 */
using System;
using DG.Tweening;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;

public class PCUIDOTweenLawCooldownAnimationController : PCUIDOTweenCustomBase
{
    [SerializeField] private Image ImageToAnimateFillAmount;
    [SerializeField] private PCLawViewModel LawViewModel;

    [SerializeField] private float TimerSubtractionAnimationTime;

    [SerializeField] private GameObject DaysLeftLabel;
    [SerializeField] private GameObject DaysLeftLabelPulse;
    
    private Tween FillTween;

    public void StartCooldownAnimation()
    {
        // Laws that are not instant get no animation and the fill is left unchanged.
        if (!LawViewModel.IsInstant) return;

        // For a duration of 5 days: 1 - 1/10 = 0.9. A zero duration gives 0 instead of dividing by
        // zero.
        float LawDurationInDaysPercentageTenthFloat =
            LawViewModel.LawDurationInDaysFloat.Equals(0f) ? 0f : 1f - (1f / (LawViewModel.LawDurationInDaysFloat * 2f));
        
        ImageToAnimateFillAmount.fillAmount = 0f;

        FillTween = AnimateFillAmount(1f, AnimationTime).OnComplete(() =>
        {
            DaysLeftLabel.TrySetActive(true);
            DaysLeftLabelPulse.TrySetActive(true);
            
            // Drains from 1 to the computed fraction over TimerSubtractionAnimationTime.
            AnimateFillAmount(LawDurationInDaysPercentageTenthFloat, TimerSubtractionAnimationTime);
        });
    }

    public void SetCooldownStatic(bool isLawEstablished)
    {
        // The pulse label is turned off in every case; only the plain label follows this flag.
        bool isLabelEnabled = LawViewModel.IsInstant && isLawEstablished;
        
        if (isLabelEnabled)
        {
            float LawDurationInDaysPercentage =
                LawViewModel.LawDurationInDaysFloat.Equals(0f) ? 0f : 1f - (1f / (LawViewModel.LawDurationInDaysFloat * 2f));
            
            float instantLawCooldown = LawViewModel.InstantLawCooldown;

            if (float.IsNaN(instantLawCooldown))
            {
                instantLawCooldown = 0;
            }
            
            // NaN cooldown counts as 0. Cooldown 0.5 with a 5-day law gives 0.5 × 0.9 = 0.45.
            ImageToAnimateFillAmount.fillAmount = instantLawCooldown * LawDurationInDaysPercentage;
        }
        
        DaysLeftLabel.TrySetActive(isLabelEnabled);
        DaysLeftLabelPulse.TrySetActive(false);
    }

    private Tween AnimateFillAmount(float targetFill = 1, float animationTime = 1)
    {
        var updateTween = DOTween.To(() => ImageToAnimateFillAmount.fillAmount, 
            x => ImageToAnimateFillAmount.fillAmount = x, targetFill, animationTime);
        
        StartAnimationWithNoEvents(updateTween);

        return updateTween;
    }

    private void OnDisable()
    {
        // Kills the stored 0-to-1 fill tween when the component is disabled.
        FillTween?.Kill();
    }
}
