/*
 * Drives the tech tree screen's transitions between the category chooser and an open category.
 * Showing slides the tech tree container in from a side anchor to the center while fading its
 * CanvasGroup in, and moves the radial menu to its side anchor. Going back reverses this, fades
 * the chooser grid in and the active background out, and raises
 * EventTechTreeContainerHideAnimationFinished when the slide-out ends. Each moving part keeps its
 * tween in a field, so a new transition kills the previous one first, and
 * BackToMainScreenAnimationRunning marks a back transition in progress.
 */
using DG.Tweening;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.Events;
using VM;

public class PCUIDOTweenTechTreeTransitionsAnimator : PCUIDOTweenCustomBase
{
    [SerializeField]
    private float AlphaValueToSet = 1f;
    [SerializeField]
    private float BackgroundsAnimationTimeIn = .4f;
    [SerializeField]
    private float BackgroundsAnimationTimeOut = .1f;
    [SerializeField]
    private RectTransform TechTreeContainer;
    [SerializeField]
    private CanvasGroup TechTreeCanvas;
    [SerializeField]
    private RectTransform TechTreeCenterPosition;
    [SerializeField]
    private RectTransform TechTreeRightSidePosition;
    [SerializeField]
    private RectTransform TechTreeLeftSidePosition;
    [SerializeField]
    private RectTransform RadialMenuContainer;
    [SerializeField]
    private RectTransform RadialMenuCenterPosition;
    [SerializeField]
    private RectTransform RadialMenuSidePosition;
    [SerializeField]
    private CanvasGroup ChooseCategoryGridCanvas;
    [SerializeField]
    private CanvasGroup ActiveCategoryBackgroundCanvas;
    [SerializeField]
    private VMEventVoid CategoryTransitionEventForAudio;
    public UnityEvent EventTechTreeContainerHideAnimationFinished;
    public UnityEvent<PCTechTreeWindowModel.ECategoryActiveMode> EventChooseCategoryCanvasAnimationFinished;
    /// <summary>
    /// True from SmoothHideTechTree until its slide-out completes or the tech tree tween is killed;
    /// BackToMainScreenAnimation will not restart while it is set.
    /// </summary>
    public bool BackToMainScreenAnimationRunning;
    private Tween RadialMenuTween;
    private Tween TechTreeTweenShow;
    private Tween ChooseCategoryCanvasTween;
    private Tween ActiveCategoryBackgroundCanvasTween;

    /// <summary>
    /// Stops the chooser grid fade, makes the active background opaque, hides the grid only during
    /// a back transition, then reports categoryMode to listeners.
    /// </summary>
    public void HideMainScreenBackgroundAnimation(PCTechTreeWindowModel.ECategoryActiveMode categoryMode)
    {
        ChooseCategoryCanvasTween?.Kill();
        ActiveCategoryBackgroundCanvas.alpha = 1f;
        if(BackToMainScreenAnimationRunning)
        {
            ChooseCategoryGridCanvas.gameObject.SetActive(false);
        }
        EventChooseCategoryCanvasAnimationFinished?.Invoke(categoryMode);
    }
    public void BeginShowAnimation()
    {
        ActiveCategoryBackgroundCanvasTween?.Kill();
        KillTechTreeShowAnimation();
        RadialMenuTween?.Kill();
        TechTreeCanvas.alpha = 0;
        MoveTechTreeFromRight();
        MoveRadialMenuToSide();
    }
    public void BackToMainScreenAnimation()
    {
        if (BackToMainScreenAnimationRunning)
        {
            return;
        }
        ChooseCategoryCanvasTween?.Kill();
        SmoothHideTechTree();
        MoveRadialMenuToCenter();
    }
    public void SmoothHideTechTree()
    {
        // Killing clears the running flag, so it must come before the flag is set.
        KillTechTreeShowAnimation();
        BackToMainScreenAnimationRunning = true;
        ActiveCategoryBackgroundCanvasTween?.Kill();
        ChooseCategoryCanvasTween?.Kill();
        ChooseCategoryGridCanvas.alpha = 0;
        ChooseCategoryGridCanvas.gameObject.SetActive(true);
        // The grid fades in over BackgroundsAnimationTimeIn while the active background fades out
        // over BackgroundsAnimationTimeOut, 0.4 and 0.1 seconds by default.
        ChooseCategoryCanvasTween = AnimateFadeIn(ChooseCategoryGridCanvas, BackgroundsAnimationTimeIn);
        ActiveCategoryBackgroundCanvasTween = AnimateFadeOut(ActiveCategoryBackgroundCanvas, BackgroundsAnimationTimeOut);
        // Only the movement tween is stored and carries the completion callback; the fade started
        // with it is not kept, so killing TechTreeTweenShow stops the slide but not the fade.
        TechTreeTweenShow = AnimateTransformWithFadeOut(TechTreeContainer, TechTreeCanvas, TechTreeRightSidePosition.localPosition, 0f);
        TechTreeTweenShow.OnComplete(OnTechTreeContainerHideAnimationFinished);
    }
    /// <summary>
    /// A negative direction slides in from the left and a positive one from the right; zero changes
    /// nothing and raises no audio event.
    /// </summary>
    public void MoveTechTreeConditional(int direction)
    {
        if (direction == 0)
        {
            return;
        }
        if (direction < 0)
        {
            MoveTechTreeFromLeft();
        }
        else
        {
            MoveTechTreeFromRight();
        }
        CategoryTransitionEventForAudio.Invoke();
    }

    private void KillTechTreeShowAnimation()
    {
        TechTreeTweenShow?.Kill();
        BackToMainScreenAnimationRunning = false;
    }
    private void MoveTechTreeFromRight()
    {
        KillTechTreeShowAnimation();
        // Cuts a still-running radial menu move short and makes the active background opaque
        // before the slide starts.
        ResetToCategoryChosenState();
        TechTreeTweenShow = AnimateTransformWithFadeIn(TechTreeRightSidePosition.localPosition, TechTreeContainer, TechTreeCanvas, TechTreeCenterPosition.localPosition);
    }
    private void MoveTechTreeFromLeft()
    {
        KillTechTreeShowAnimation();
        ResetToCategoryChosenState();
        TechTreeTweenShow = AnimateTransformWithFadeIn(TechTreeLeftSidePosition.localPosition, TechTreeContainer, TechTreeCanvas, TechTreeCenterPosition.localPosition);
    }

    public void MoveRadialMenuToSide()
    {
        RadialMenuTween?.Kill();
        RadialMenuTween = AnimateTransition(RadialMenuContainer, RadialMenuSidePosition.localPosition);
    }
    public void MoveRadialMenuToCenter()
    {
        RadialMenuTween?.Kill();
        RadialMenuTween = AnimateTransition(RadialMenuContainer, RadialMenuCenterPosition.localPosition);
    }

    private Tween AnimateTransformWithFadeIn(Vector3 startPosition, RectTransform positionToTransition, CanvasGroup groupToFade, Vector3 endPosition, float additionalDelay = 0f)
    {
        Vector3 ContainerPosition = positionToTransition.localPosition;
        // Snaps to the start x and y but keeps the current z before the slide begins.
        positionToTransition.localPosition = new Vector3(startPosition.x,startPosition.y,ContainerPosition.z);
        Tween Tween = AnimateTransition(positionToTransition, endPosition, additionalDelay);
        // The fade runs from 0 to AlphaValueToSet with the same duration and delay as the move;
        // its tween is not returned.
        AnimateFadeIn(groupToFade, AnimationTime).SetDelay(additionalDelay);
        return Tween;
    }

    private Tween AnimateTransformWithFadeOut(RectTransform positionToTransition, CanvasGroup groupToFade, Vector3 endPosition, float additionalDelay = 0f)
    {
        Tween Tween = AnimateTransition(positionToTransition, endPosition, additionalDelay);
        AnimateFadeOut(groupToFade, AnimationTime).SetDelay(additionalDelay);
        return Tween;
    }
    private Tween AnimateTransition(RectTransform positionToTransition, Vector3 endPosition, float additionalDelay = 0f)
    {
        Tween FTween = positionToTransition.DOLocalMove(endPosition, AnimationTime);
        StartAnimationWithNoEvents(FTween);
        FTween.SetDelay(additionalDelay);
        return FTween;
    }
    private Tween AnimateFadeIn(CanvasGroup groupToFade, float animationTime)
    {
        // Starting from 0 makes every fade-in run fully, whatever alpha the group had.
        groupToFade.alpha = 0;
        return AnimateFade(groupToFade, AlphaValueToSet, animationTime);
    }
    private Tween AnimateFadeOut(CanvasGroup groupToFade, float animationTime)
    {
        return AnimateFade(groupToFade, 0f, animationTime);
    }
    private Tween AnimateFade(CanvasGroup groupToFade, float alphaToSet, float animationTime)
    {
        Tween Value = groupToFade.DOFade(alphaToSet, animationTime);
        StartAnimationWithNoEvents(Value);
        return Value;
    }
    private void OnTechTreeContainerHideAnimationFinished()
    {
        // Listeners run before the flag is cleared, so they still see
        // BackToMainScreenAnimationRunning as true.
        EventTechTreeContainerHideAnimationFinished?.Invoke();
        BackToMainScreenAnimationRunning = false;
    }
    public void OnCategorySetWithNoAnimation()
    {
        // Applies the show transition's end layout instantly, using alpha 1 for the tech tree
        // rather than AlphaValueToSet.
        ActiveCategoryBackgroundCanvas.alpha = 1f;
        TechTreeCanvas.alpha = 1f;
        RadialMenuContainer.localPosition = RadialMenuSidePosition.localPosition;
        TechTreeContainer.localPosition = TechTreeCenterPosition.localPosition;
    }
    public void ResetToCategoryChosenState()
    {
        // Only a radial tween that is alive and playing is killed and snapped to the side; a
        // finished or paused one keeps its position.
        if (RadialMenuTween != null && RadialMenuTween.IsActive() && RadialMenuTween.IsPlaying())
        {
            RadialMenuTween.Kill();
            RadialMenuContainer.localPosition = RadialMenuSidePosition.localPosition;
        }
        ActiveCategoryBackgroundCanvasTween?.Kill();
        ActiveCategoryBackgroundCanvas.alpha = 1f;
    }

    private void OnDisable()
    {
        RadialMenuTween?.Kill();
        KillTechTreeShowAnimation();
        ChooseCategoryCanvasTween?.Kill();
        ActiveCategoryBackgroundCanvasTween?.Kill();
        // Restores the main-screen layout, so the next enable starts from opaque canvases, a
        // centered radial menu and a centered tech tree.
        ChooseCategoryGridCanvas.alpha = 1f;
        ActiveCategoryBackgroundCanvas.alpha = 1f;
        TechTreeCanvas.alpha = 1f;
        RadialMenuContainer.localPosition = RadialMenuCenterPosition.localPosition;
        TechTreeContainer.localPosition = TechTreeCenterPosition.localPosition;
    }
}
