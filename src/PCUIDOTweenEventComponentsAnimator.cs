/*
 * Plays a game-event panel's entrance and exit with DOTween. Each element is first placed a fixed
 * offset below its current spot (to the right, for the actor) at alpha 0, then slides back while
 * fading in. BeginEventShowAnimation resets alphas, rebuilds the layout and, two frames later,
 * starts a chain in which each tween's OnComplete starts the next: main text, then an optional
 * electricity or clan step, then objectives, then choices and actor together.
 * BeginEventHideAnimation slides the elements toward their offset positions while fading them out.
 * Show and hide both set UIController's pause-menu block flag and turn off choices raycasts until
 * they end.
 */
using System;
using System.Collections;
using DG.Tweening;
using PC;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PCUIDOTweenEventComponentsAnimator : PCUIDOTweenCustomBase
{
    /// <summary>
    /// Alpha that fade-ins end at; fade-outs end at 0.
    /// </summary>
    [SerializeField] private float AlphaValueToSet = 1f;
    /// <summary>
    /// Vertical slide distance, subtracted from the current local y to get a start position.
    /// </summary>
    [SerializeField] private float StartToTargetPositionDifference = 100f;
    /// <summary>
    /// Horizontal slide distance for the actor, added to x rather than subtracted.
    /// </summary>
    [SerializeField] private float StartToTargetPositionDifferenceX = 100f;
    /// <summary>
    /// Delay shared by the choices and actor tweens in the last show step, so both start together
    /// after it.
    /// </summary>
    [SerializeField] private float DelayBeforeLastStep = 0.2f;
    
    /// <summary>
    /// AnimationForBlockPauseMenuActive is set true when a show starts or a hide's main-text tween
    /// starts, and false when the respective sequence finishes.
    /// </summary>
    [Inject] private IUIController UIController;
    
    [SerializeField] private RectTransform ParentLayouter = null;
    [SerializeField] private RectTransform MainTextConatiner1 = null;
    [SerializeField] private CanvasGroup MainTextCanvas1 = null;
    [SerializeField] private RectTransform ObjectivesConatiner2 = null;
    [SerializeField] private CanvasGroup ObjectivesCanvas2 = null;
    [SerializeField] private RectTransform ChoicesConatiner3 = null;
    [SerializeField] private CanvasGroup ChoicesCanvas3 = null;
    [SerializeField] private RectTransform ActorConatiner3 = null;
    [SerializeField] private CanvasGroup ActorCanvas3 = null;

    [SerializeField] private RectTransform PassIconContainer = null;
    [SerializeField] private CanvasGroup PassIconCanvas = null;
    [SerializeField] private RectTransform FailIconContainer = null;
    [SerializeField] private CanvasGroup FailIconCanvas = null;

    [SerializeField] private Animator ElectricityStainAnimator;
    [SerializeField] private CanvasGroup ElectricityIconCanvas = null;
    
    [SerializeField] private Animator ClanStainAnimator;
    [SerializeField] private CanvasGroup ClanStainCanvas;
    [SerializeField] private CanvasGroup ClanIconCanvas = null;

    [SerializeField] private CanvasGroup ClanPeopleShadowCanvas = null;
    [SerializeField] private RectTransform ClanPeopleShadowContainer = null;
    
    [SerializeField] private CanvasGroup ClanNameCanvas = null;
    [SerializeField] private RectTransform ClanNameContainer = null;
    
    
    /// <summary>
    /// Reference transforms for the actor and clan-name start and target positions, which differ
    /// from the containers that actually move.
    /// </summary>
    [SerializeField] private RectTransform ActorTargetRectTransform = null;
    [SerializeField] private RectTransform ClanNameTargetRectTransform = null;

    [SerializeField] private PCGameEventChoiceViewModel EventChoiceViewModel;
    /// <summary>
    /// Its IsUnlockElectricity and IsNewClanEvent flags pick the optional middle show step and the
    /// extra elements faded on hide.
    /// </summary>
    [SerializeField] private PCGameEventViewModel GameEventViewModel = null;
    
    /// <summary>
    /// Pass and fail icon position, stored by BeginEventShowAnimation and put back on both icons by
    /// later calls, because hide tweens slide those icons away.
    /// </summary>
    private Vector3 PassFailLocalPosition;

    /// <summary>
    /// Tweens are kept per role so the previous one can be killed before a replacement is made,
    /// keeping two tweens from driving the same property.
    /// </summary>
    private Tween TransitionTween1;
    private Tween TransitionTween2;
    private Tween TransitionTween3;
    private Tween TransitionTween4;
    private Tween ElectricityIconFadeTween;
    private Tween ClanIconFadeTween;
    private Tween ClanPeopleShadowTransitionTween;
    private Tween ClanNameTransitionTween;
    private Tween FadeOutTween1;
    private Tween FadeOutTween2;
    private Tween FadeOutTween3;
    private Tween FadeOutTween4;
    private Tween FadeOutTween5;
    private Tween FadeOutTween6;
    private Tween ElectricityFadeOutTween;
    private Tween ClanPeopleShadowFadeOutTween;

    /// <summary>
    /// Raised when the choices tween of the last show step completes.
    /// </summary>
    public event Action EventStartSequenceFinished;
    /// <summary>
    /// Raised when the main-text hide tween starts, before choices raycasts are turned off.
    /// </summary>
    public event Action EventHideSequenceStarted;

    /// <summary>
    /// Recomputed on every read from the element's current local position, so each value shifts
    /// once the element has moved.
    /// </summary>
    private Vector3 MainTextStartingPosition => GetStartingPositionAxis(MainTextConatiner1);
    private Vector3 ObjectivesStartingPosition => GetStartingPositionAxis(ObjectivesConatiner2);
    private Vector3 ChoicesStartingPosition => GetStartingPositionAxis(ChoicesConatiner3);
    private Vector3 PassIconStartingPosition => GetStartingPositionAxis(PassIconContainer);
    private Vector3 FailIconStartingPosition => GetStartingPositionAxis(FailIconContainer);
    private Vector3 ClanPeopleShadowStartingPosition => GetStartingPositionAxis(ClanPeopleShadowContainer);
    private Vector3 ClanNameStartingPosition => GetStartingPositionAxis(ClanNameTargetRectTransform);
    private Vector3 ActorStartingPosition => GetStartingPositionAxis(ActorTargetRectTransform, true);

    public void RebuildLayouts()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(ParentLayouter);
    }

    /// <summary>
    /// For localPosition (0, 50, 0) and both offsets 100, this returns (0, -50, 0), or (100, 50, 0)
    /// when setX is true.
    /// </summary>
    private Vector3 GetStartingPositionAxis(RectTransform targetPosition, bool setX = false)
    {
        var localPosition = targetPosition.localPosition;
        return !setX
            ? new Vector3(localPosition.x, localPosition.y - StartToTargetPositionDifference, localPosition.z)
            : new Vector3(localPosition.x + StartToTargetPositionDifferenceX, localPosition.y, localPosition.z);
    }
    
    public void BeginEventShowAnimation()
    {
        // Raised here rather than in AnimationStep1 so the block covers the two-frame wait.
        UIController.AnimationForBlockPauseMenuActive = true;
        
        TransitionTween1?.Kill();
        TransitionTween2?.Kill();
        TransitionTween3?.Kill();
        TransitionTween4?.Kill();

        ElectricityIconFadeTween?.Kill();
        ClanIconFadeTween?.Kill();
        
        // Runs before the delayed start, so AnimationStep1 reads positions after the layout
        // rebuild.
        RebuildLayouts();
        
        // Faded elements start invisible; pass and fail icons are shown at full alpha and are not
        // faded in.
        MainTextCanvas1.alpha = 0f;
        ObjectivesCanvas2.alpha = 0f;
        ChoicesCanvas3.alpha = 0f;
        ActorCanvas3.alpha = 0f;
        PassIconCanvas.alpha = 1f;
        FailIconCanvas.alpha = 1f;

        ElectricityIconCanvas.alpha = 0f;
        
        ClanPeopleShadowCanvas.alpha = 0f;
        ClanIconCanvas.alpha = 0f;

        ClanNameCanvas.alpha = 0f;
        
        // The first branch stores the pass icon's current position; the second moves both icons
        // back to the stored position.
        if (PassFailLocalPosition.IsZero())
        {
            PassFailLocalPosition = PassIconContainer.localPosition;
        }
        else
        {
            PassIconContainer.localPosition = PassFailLocalPosition;
            FailIconContainer.localPosition = PassFailLocalPosition;
        }

        // Nothing moves yet; positions are read in AnimationStep1, two frames after this call.
        StartCoroutine(DelayedAnimationStart());
    }

    /// <summary>
    /// Returns the actor slide so callers can hook its completion. Each hide slide targets its
    /// starting-position value, offset from where the element currently is.
    /// </summary>
    public Tween BeginEventHideAnimation()
    {
        FadeOutTween1?.Kill();

        // Only the main-text tween carries the hide start and finish hooks, so the hide counts as
        // finished when this slide ends.
        FadeOutTween1 = AnimateTransformWithFadeOut(MainTextConatiner1, MainTextCanvas1, MainTextStartingPosition.y).OnStart(() =>
            ExecuteHideSequenceStarted()).OnComplete(() => ExecuteHideSequenceFinished());

        FadeOutTween2?.Kill();

        FadeOutTween2 = AnimateTransformWithFadeOut(ObjectivesConatiner2, ObjectivesCanvas2, ObjectivesStartingPosition.y);

        FadeOutTween3?.Kill();

        FadeOutTween3 = AnimateTransformWithFadeOut(ChoicesConatiner3, ChoicesCanvas3, ChoicesStartingPosition.y);

        FadeOutTween4?.Kill();

        // The actor moves along x toward ActorTargetRectTransform's x plus
        // StartToTargetPositionDifferenceX.
        FadeOutTween4 = AnimateTransformWithFadeOut(ActorConatiner3, ActorCanvas3, ActorStartingPosition.x, true);

        FadeOutTween5?.Kill();

        FadeOutTween5 = AnimateTransformWithFadeOut(PassIconContainer, PassIconCanvas, PassIconStartingPosition.y);

        FadeOutTween6?.Kill();

        FadeOutTween6 = AnimateTransformWithFadeOut(FailIconContainer, FailIconCanvas, FailIconStartingPosition.y);

        // The electricity icon fades but does not move.
        if (GameEventViewModel.IsUnlockElectricity)
        {
            ElectricityFadeOutTween?.Kill();
            
            ElectricityFadeOutTween = AnimateFadeOut(ElectricityIconCanvas);
        }

        if (GameEventViewModel.IsNewClanEvent)
        {
            ClanPeopleShadowFadeOutTween?.Kill();
            
            ClanPeopleShadowFadeOutTween = AnimateTransformWithFadeOut(ClanPeopleShadowContainer, ClanPeopleShadowCanvas, ClanPeopleShadowStartingPosition.y);
        }

        // With ActorConatiner3 sharing AnimationTime and no delay, this tween ends with the others
        // it was started with.
        return FadeOutTween4;
    }

    private IEnumerator DelayedAnimationStart()
    {
        // Two null yields wait two frames before the first step starts.
        yield return null;
        yield return null;

        AnimationStep1();
    }

    private void AnimationStep1()
    {
        TransitionTween1?.Kill();
        
        // Electricity is checked first, so when both flags are set only the electricity step runs
        // before objectives.
        if (GameEventViewModel.IsUnlockElectricity)
        {
            // Arguments are evaluated left to right before the method moves the container, so the
            // target y is the pre-move position and the start is 100 below it with the default
            // offset.
            TransitionTween1 = AnimateTransformWithFadeIn(MainTextStartingPosition, MainTextConatiner1, MainTextCanvas1, MainTextConatiner1.localPosition.y).OnComplete(AnimationElectricityStep).OnStart(() => ExecuteShowSequenceStarted());
            return;
        }
        if (GameEventViewModel.IsNewClanEvent)
        {
            AnimateTransformWithFadeIn(MainTextStartingPosition, MainTextConatiner1, MainTextCanvas1, MainTextConatiner1.localPosition.y).OnComplete(AnimationClanStep).OnStart(() => ExecuteShowSequenceStarted());
            return;
        }
            
        TransitionTween1 = AnimateTransformWithFadeIn(MainTextStartingPosition, MainTextConatiner1, MainTextCanvas1, MainTextConatiner1.localPosition.y).OnComplete(AnimationStep2).OnStart(() => ExecuteShowSequenceStarted());
    }

    private void AnimationStep2()
    {
        TransitionTween2?.Kill();

        TransitionTween2 = AnimateTransformWithFadeIn(ObjectivesStartingPosition, ObjectivesConatiner2, ObjectivesCanvas2, ObjectivesConatiner2.localPosition.y)
            .OnComplete(AnimationStep3);
    }

    private void AnimationStep3()
    {
        TransitionTween3?.Kill();

        // Completion of the choices tween ends the show sequence.
        TransitionTween3 = AnimateTransformWithFadeIn(ChoicesStartingPosition, ChoicesConatiner3, ChoicesCanvas3, ChoicesConatiner3.localPosition.y, false, DelayBeforeLastStep)
            .OnComplete(() => ExecuteShowSequenceFinished());

        TransitionTween4?.Kill();

        // ActorConatiner3 is moved, but its start and target x both come from
        // ActorTargetRectTransform.
        TransitionTween4 = AnimateTransformWithFadeIn(ActorStartingPosition, ActorConatiner3, ActorCanvas3, ActorTargetRectTransform.localPosition.x, true, DelayBeforeLastStep);
    }

    private void AnimationElectricityStep()
    {
        ElectricityIconFadeTween?.Kill();
        
        // The icon fades over 1.5 s instead of AnimationTime, and objectives start only after that
        // fade.
        ElectricityIconFadeTween = AnimateFadeIn(ElectricityIconCanvas, 1.5f).OnComplete(AnimationStep2);

        ElectricityStainAnimator.SetBool("PlayAnimation", true);
    }

    private void AnimationClanStep()
    {
        ClanPeopleShadowTransitionTween?.Kill();

        ClanPeopleShadowTransitionTween = AnimateTransformWithFadeIn(ClanPeopleShadowStartingPosition, ClanPeopleShadowContainer, ClanPeopleShadowCanvas, ClanPeopleShadowContainer.localPosition.y);
        
        ClanNameTransitionTween?.Kill();

        // Start y comes from ClanNameTargetRectTransform, target y from ClanNameContainer; this
        // tween's completion starts objectives.
        ClanNameTransitionTween = AnimateTransformWithFadeIn(ClanNameStartingPosition, ClanNameContainer, ClanNameCanvas, ClanNameContainer.localPosition.y).OnComplete(AnimationStep2);

        ClanIconFadeTween?.Kill();
        
        ClanIconFadeTween = AnimateFadeIn(ClanIconCanvas, 1.5f);

        ClanStainAnimator.SetBool("PlayAnimation", true);

        // The stain fades to 0 over 1 s after a 2.5 s delay; ExecuteHideSequenceFinished sets its
        // alpha back to 1.
        ClanStainCanvas.DOFade(0f, 1f).SetDelay(2.5f).SetUpdate(IgnoreTimeScale);
    }

    /// <summary>
    /// Snaps the transform to the start value on one axis, then tweens that axis to positionToSet
    /// while a fade from 0 runs with the same delay. The movement tween is returned, so callers
    /// chain on movement rather than on the fade.
    /// </summary>
    private Tween AnimateTransformWithFadeIn(Vector3 startPosition, RectTransform positionToTransition, CanvasGroup groupToFade, float positionToSet, bool manipulateX = false, float additionalDelay = 0f)
    {
        var localPosition = positionToTransition.localPosition;
        positionToTransition.localPosition = manipulateX
            ? new Vector3(startPosition.x, localPosition.y, localPosition.z)
            : new Vector3(localPosition.x, startPosition.y, localPosition.z);

        var resultTween = AnimateTransition(positionToTransition, groupToFade, positionToSet, manipulateX, additionalDelay);
        var fadeTween = AnimateFadeIn(groupToFade).SetDelay(additionalDelay);

        return resultTween;
    }
    
    /// <summary>
    /// Unlike the fade-in variant, no snap happens; the slide starts from the current position and
    /// the fade from the current alpha.
    /// </summary>
    private Tween AnimateTransformWithFadeOut(RectTransform positionToTransition, CanvasGroup groupToFade, float positionToSet, bool manipulateX = false, float additionalDelay = 0f)
    {
        var resultTween = AnimateTransition(positionToTransition, groupToFade, positionToSet, manipulateX, additionalDelay);
        var fadeTween = AnimateFadeOut(groupToFade).SetDelay(additionalDelay);

        return resultTween;
    }

    /// <summary>
    /// Tweens only one axis through a getter and setter, reading the other axis live on each
    /// update. Assigning a Vector2 sets local z to 0.
    /// </summary>
    private Tween AnimateTransition(RectTransform positionToTransition, CanvasGroup groupToFade, float positionToSet, bool manipulateX = false, float additionalDelay = 0f)
    {
        float currentYPosition;
        float currentXPosition;
        
        var resultTween = !manipulateX
            ? DOTween.To(() => positionToTransition.localPosition.y, 
                x => {
                    currentYPosition = x;
                    positionToTransition.localPosition = new Vector2(positionToTransition.localPosition.x, currentYPosition);
                }, positionToSet, AnimationTime)
            : DOTween.To(() => positionToTransition.localPosition.x, 
                x => {
                    currentXPosition = x;
                    positionToTransition.localPosition = new Vector2(currentXPosition, positionToTransition.localPosition.y);
                }, positionToSet, AnimationTime);

        StartAnimationWithNoEvents(resultTween);
        // The delay is applied after StartAnimationWithNoEvents has been called on the tween.
        resultTween.SetDelay(additionalDelay);
        return resultTween;
    }

    private Tween AnimateFadeIn(CanvasGroup groupToFade, float overrideDuration = 0f)
    {
        // Forcing alpha to 0 makes each fade-in start from transparent, whatever the current
        // alpha.
        groupToFade.alpha = 0f;

        Tween fadeTween = AnimateFade(groupToFade, AlphaValueToSet, overrideDuration);
        
        return fadeTween;
    }

    private Tween AnimateFadeOut(CanvasGroup groupToFade, float overrideDuration = 0f)
    {
        Tween fadeTween = AnimateFade(groupToFade, 0f, overrideDuration);
        
        return fadeTween;
    }

    private Tween AnimateFade(CanvasGroup groupToFade, float alphaToSet, float overrideDuration = 0f)
    {
        // 0 means no override: overrideDuration 1.5 gives 1.5 s, 0 gives AnimationTime.
        var animationTime = overrideDuration == 0f ? AnimationTime : overrideDuration;

        var fadeTween = groupToFade.DOFade(alphaToSet, animationTime);
        StartAnimationWithNoEvents(fadeTween);

        return fadeTween;
    }
    
    private void ExecuteShowSequenceStarted()
    {
        SetChoicesCanvasRaycast(false);
    }
    
    private void ExecuteShowSequenceFinished()
    {
        EventStartSequenceFinished?.Invoke();

        SetChoicesCanvasRaycast(true);
        EventChoiceViewModel.ShowOnboardingEmblems();
        UIController.AnimationForBlockPauseMenuActive = false;
    }
    
    private void ExecuteHideSequenceStarted()
    {
        UIController.AnimationForBlockPauseMenuActive = true;

        EventHideSequenceStarted?.Invoke();
        
        SetChoicesCanvasRaycast(false);
    }
    
    private void ExecuteHideSequenceFinished()
    {
        UIController.AnimationForBlockPauseMenuActive = false;
        SetChoicesCanvasRaycast(true);
        ClanStainCanvas.alpha = 1f;
    }

    private void SetChoicesCanvasRaycast(bool active)
    {
        // Blocking raycasts off stops the choices canvas from taking clicks while a sequence runs.
        ChoicesCanvas3.blocksRaycasts = active;
    }
}
