/*
 * Chains DOTween animations for a tribe leader portrait. The avatar scales and fades in, and its
 * completion starts the overlay slide-in. The overlay slide-out ends by shrinking and fading the
 * avatar, which then tells the leader button that hiding finished. Every tween takes its update
 * mode from the base class's IgnoreTimeScale. Each tween is kept in a field so that OnDestroy can
 * kill it.
 */
using DG.Tweening;
using UnityEngine;
using static DG.Tweening.Ease;

public class PCUIDOTweenTribeLeaderPortraitAnimations : PCUIDOTweenCustomBase
{
    [SerializeField] private RectTransform AvatarObjectToAnimate;
    [SerializeField] private CanvasGroup AvatarCanvasGroupToFade;
    [SerializeField] private RectTransform OverlayObjectToMove;
    [SerializeField] private CanvasGroup OverlayCanvasGroupToFade;
    [SerializeField] private PC.UI.PCUIHUDTribeLeaderButton LeaderPortraitObject;

    private Tween OverlaySlideInOutTweenMove;
    private Tween OverlaySlideInOutTweenFade;
    private Tween AvatarTweenFade;
    private Tween AvatarTweenScale;
    private Tween SlideOutTween;
    
    public void OverlayElementsSlideInAnimation()
    {
        // The overlay starts 300 units below its local origin and moves up to the origin over 1
        // second while fading in over 0.5 seconds.
        OverlaySlideInOutTweenMove = OverlayObjectToMove.DOLocalMove(new Vector3(0f, 0f, 0f), 1f).SetUpdate(IgnoreTimeScale).From(new Vector3(0f, -300f, 0f));
        OverlaySlideInOutTweenFade = OverlayCanvasGroupToFade.DOFade(1f, 0.5f).SetUpdate(IgnoreTimeScale).From(0f);  
    }

    public void OverlayElementsSlideOutAnimation()
    {
        OverlaySlideInOutTweenFade = OverlayCanvasGroupToFade.DOFade(0f, 0.85f).SetDelay(0.2f).SetUpdate(IgnoreTimeScale);
        // Both overlay tweens wait 0.2 seconds. Finishing the move starts
        // AvatarDisappearAnimation.
        OverlaySlideInOutTweenMove = OverlayObjectToMove.DOLocalMove(new Vector3(0f, -300f), 1f).SetDelay(0.2f).SetUpdate(IgnoreTimeScale).OnComplete(AvatarDisappearAnimation);
    }

    //AVATAR

    public void AvatarAppearAnimation()
    {
        // The overlay is hidden first so it stays invisible until the avatar scale finishes and
        // the slide-in begins.
        OverlayCanvasGroupToFade.alpha = 0f;
        // After a 0.5 second delay the avatar grows from 0.1 to full scale over 0.75 seconds.
        AvatarTweenScale = AvatarObjectToAnimate.DOScale(1f, 0.75f).From(0.1f).SetDelay(0.5f).SetEase(OutQuad).SetUpdate(IgnoreTimeScale).OnComplete(OverlayElementsSlideInAnimation);
        AvatarTweenFade = AvatarCanvasGroupToFade.DOFade(1f, 0.75f).From(0f).SetDelay(0.5f).SetUpdate(IgnoreTimeScale);
    }

    public void AvatarDisappearAnimation()
    {        
        // When the shrink completes, the leader button is notified that the hide animation
        // finished.
        AvatarTweenScale = AvatarObjectToAnimate.DOScale(0f, 1f).SetEase(OutQuad).SetUpdate(IgnoreTimeScale).OnComplete(LeaderPortraitObject.InvokeEventHideLeaderAnimationFinished);
        AvatarTweenFade = AvatarCanvasGroupToFade.DOFade(0f, 1f).SetUpdate(IgnoreTimeScale);
    }

    public Tween SlideAfterBanishAnimation(Vector3 newPos)
    {
        if(SlideOutTween != null)
        {
            // A running slide is killed first so two moves don't drive the same transform.
            SlideOutTween.Kill();
        }
        SlideOutTween = LeaderPortraitObject.gameObject.transform.DOLocalMove(newPos, 1f).SetUpdate(IgnoreTimeScale);
        return SlideOutTween;
    }

    private void OnDestroy()
    {
        SlideOutTween?.Kill();
        SlideOutTween = null;
        OverlaySlideInOutTweenFade?.Kill();
        OverlaySlideInOutTweenFade = null;
        OverlaySlideInOutTweenMove?.Kill();
        OverlaySlideInOutTweenMove = null;
        AvatarTweenFade?.Kill();
        AvatarTweenFade = null;
        AvatarTweenScale?.Kill();
        AvatarTweenScale = null;
    }
}
