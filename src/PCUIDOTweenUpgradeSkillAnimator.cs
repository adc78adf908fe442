/*
 * Shows or hides a level-up indicator. Setting IsLvlUpAvailable to true shows it at full alpha and
 * cancels any pending fade. Setting it to false schedules a fade-out through the injected
 * coroutine manager after SplashAnimationDuration seconds. The fade tween ends in
 * SetDisabledState, which hides the listed objects and clears IsDuringFadeOutAnimation. While that
 * flag is set, RefreshDescriptionStateAndText does not hide the description for an empty skill.
 * Disabling the component, or a skill model change, cancels both the scheduled fade and the tween
 * and hides everything at once.
 */
using System.Collections.Generic;
using DG.Tweening;
using PC;
using PC.Citizens;
using UnityEngine;
using Zenject;

public class PCUIDOTweenUpgradeSkillAnimator : PCUIDOTweenCustomBase
{
    [Inject] private PCCoroutineManager CoroutineManager;

    [SerializeField]
    private List<GameObject> ObjectsToActivateWhenLvlUpAvailable = new List<GameObject>();
    [SerializeField]
    private CanvasGroup CanvasGroupToManipulate;
    [SerializeField]
    private TMPro.TextMeshProUGUI SkillDescription;
    [SerializeField]
    private float SplashAnimationDuration = 4.0f;

    private Coroutine StartFadeCoroutine;
    
    private Tween FadeTween;

    private bool _IsDuringFadeOutAnimation;
    public bool IsDuringFadeOutAnimation
    {
        get => _IsDuringFadeOutAnimation;
        set => _IsDuringFadeOutAnimation = value;
    }
    
    private bool _IsLvlUpAvailable;
    
    public bool IsLvlUpAvailable
    {
        get => _IsLvlUpAvailable;
        set
        {
            _IsLvlUpAvailable = value;
            if(_IsLvlUpAvailable)
            {               
                TryKillFadeTween();
                SetEnabledState();
                CoroutineManager.CancelCoroutine(StartFadeCoroutine);  
                IsDuringFadeOutAnimation = false;
            }
            else
            {
                // Example: with the default 4 seconds, the indicator stays fully visible for 4
                // seconds before AnimateFadeOut runs.
                StartFadeCoroutine = CoroutineManager.DelayedCall(SplashAnimationDuration, AnimateFadeOut, true);
                // The flag is set during the delay too, not only while the tween runs.
                IsDuringFadeOutAnimation = true;
            }
        }
    }
    
    public void UpgradeSkillModelChanged()
    {
        SkillDescription.gameObject.TrySetActive(false);
        TryKillFadeTween();
        SetDisabledState();
        CoroutineManager.CancelCoroutine(StartFadeCoroutine);
    }

    private void OnDisable()
    {
        TryKillFadeTween();
        SetDisabledState();
        CoroutineManager.CancelCoroutine(StartFadeCoroutine); 
    }
    
    private void OnEnable() 
    { 
        SkillDescription.gameObject.TrySetActive(false);
        // The look is rebuilt from the stored flag because OnDisable forced the disabled state. A
        // fade that was scheduled before disabling was cancelled and does not resume.
        if(_IsLvlUpAvailable)
        {
            SetEnabledState();
        }
        else
        {   
            SetDisabledState();
        }
    }

    private void SetEnabledState()
    {
        CanvasGroupToManipulate.alpha = 1.0f;
        foreach (var item in ObjectsToActivateWhenLvlUpAvailable)
        {
            item.TrySetActive(true);
        }
    }
    
    private void SetDisabledState()
    {
        // Clearing the flag here ends the fade-out phase once the fade tween completes.
        IsDuringFadeOutAnimation = false;
        CanvasGroupToManipulate.alpha = 0.0f;
        foreach (var item in ObjectsToActivateWhenLvlUpAvailable)
        {
            item.TrySetActive(false);
        }
    }
    
    private void AnimateFadeOut()
    {
        foreach (var item in ObjectsToActivateWhenLvlUpAvailable)
        {
            item.TrySetActive(false);
        }
        // The description is hidden as soon as the fade starts, so it is not shown while the alpha
        // drops.
        SkillDescription.gameObject.TrySetActive(false);
        AnimateFade(0.0f);
    }
    
    private void TryKillFadeTween()
    {
        if (FadeTween != null)
        {
            FadeTween.Kill();
        }
    }
    
    private void AnimateFade(float alphaToSet)
    {
        // The previous fade is killed first so that only one fade tween drives the canvas group.
        TryKillFadeTween();
        FadeTween = CanvasGroupToManipulate
            .DOFade(alphaToSet, AnimationTime)
            .OnComplete(SetDisabledState);
        StartAnimationWithNoEvents(FadeTween);
    }

    public void RefreshDescriptionStateAndText(KeyValuePair<PCCitizenSkillAsset, PCCitizenSkillInstance> skill)
    {
        // skill.Key is tested through its conversion to bool, so a missing asset takes the else
        // branch.
        if (skill.Key)
        {
            SkillDescription.gameObject.TrySetActive(true);
            SkillDescription.text = skill.Key.GetLocalizedDescription();
        }
        else
        {
            if (!IsDuringFadeOutAnimation)
            {
                SkillDescription.gameObject.TrySetActive(false);
            }
        }
    }
}
