/*
 * Drives the chapter screen with DOTween. Steps one to three slide and fade in the header, body
 * text and objective, each chained to the next through OnComplete. Step four brings in the main
 * button and makes it clickable when its fade finishes. Step four is held back while autosave is
 * on and an autosave is queued; GameManager's save-completed event then runs it. HeaderFadeOut
 * re-enables input, unblocks quests after a delay and ends in RestoreDefault, which puts alphas,
 * colours, raycast targets and the header position back. The header position it restores is
 * recorded in step one, so step one must run before RestoreDefault.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
using Zenject;
using PC.Quests;
using PC.SaveLoad;
using VM;
using VM.UI;
using Rewired;
using UnityEngine.UI;
using I2.Loc;

namespace PC.UI {
    public class PCUIDOTweenChapterTransitions : PCUIDOTweenCustomBase {
        [SerializeField] private RectTransform PositionToTransition;
        [SerializeField] private RectTransform ChapterHeaderRect;
        [SerializeField] private RectTransform ChapterBodyTextRect;
        [SerializeField] private RectTransform ChapterBodyObjectiveRect;
        [SerializeField] private RectTransform MainButtonRect;

        [SerializeField] private float _YPositionToSet;
        /// <summary>
        /// Holds the last y value written by the movement tween.
        /// </summary>
        private float _CurrentYPosition;

        [SerializeField] private float BodyAnimationTime;
        [SerializeField] private float BodyEndAnimationValue;
        [SerializeField] private float HeaderFadeOutTime;
        [SerializeField] private float DelayTimeBeforeFadeOut;

        [SerializeField] private Image BackgroundColorToFade;
        [SerializeField] private Image CoverBackground;

        [SerializeField] private Image DivImage;

        [SerializeField] private CanvasGroup ChapterBodyObjective;
        [SerializeField] private CanvasGroup ChapterBodyText;
        [SerializeField] private CanvasGroup ChapterBody;
        [SerializeField] private CanvasGroup ChapterHeader;
        [SerializeField] private CanvasGroup MainButton;
        [SerializeField] private PCUIChapterView ChapterView;
        [SerializeField] private CanvasGroup FullscreenAnimationObject;

        [SerializeField] private VMMultiGraphicButton MainButtonComponent;

        [Zenject.Inject] PCQuestManager QuestManager;
        [Zenject.Inject] public IGameManager GameManager;
        [Zenject.Inject] PCSaveSlotsManager SaveSlotsManager;

        /// <summary>
        /// This is the target scale for the transition object during AnimateMovement.
        /// RestoreDefault snaps the scale back to 1.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float HeaderScaleAnimationSize;
        private Vector3 InitialHeaderPosition;
        
        private void OnEnable() {
            // Subscribed in OnEnable and removed in OnDisable, so the object hears save
            // completion only while shown, again after each re-enable.
            GameManager.EventAfterGameSaveCompleted += TriggerOnAutosavingEnd;
        }

        private void OnDisable() {
            GameManager.EventAfterGameSaveCompleted -= TriggerOnAutosavingEnd;
        }

        private void TriggerOnAutosavingEnd() {
            // This checks only the preference, not whether a save was queued, so any completed
            // save while enabled with autosave on runs step four.
            if (IsAutoSaveOn()) {
                MoveInAndFadeAnimationStepFour();
            }
        }

        public float YPositionToSet {
            get { return _YPositionToSet;}
            set {
                // The value is compared with the object's current local y, not the stored field,
                // and the float comparison is exact. Setting the y the object already sits at
                // stores nothing and starts no tween.
                if (PositionToTransition.localPosition.y.Equals(value)) {
                    return;
                }
                _YPositionToSet = value;
                AnimateMovement();
            }
        }
        
        public void AnimateMovement() {
            // The tween reads and writes only the y coordinate, keeping x unchanged on every
            // update, and moves toward YPositionToSet over AnimationTime.
            Tween yTween = DOTween.To(()=> PositionToTransition.localPosition.y, x=> {
                _CurrentYPosition = x;
                PositionToTransition.localPosition = new Vector2(PositionToTransition.localPosition.x, _CurrentYPosition);
            }, YPositionToSet, AnimationTime);
            Tween scaleTween = PositionToTransition.DOScale(HeaderScaleAnimationSize, AnimationTime);
            StartAnimation(yTween);
            StartAnimationWithNoEvents(scaleTween);
        }

        public void AnimateFadeOut() {
            // The backgrounds stop taking raycasts while they fade; RestoreDefault turns them back
            // on.
            BackgroundColorToFade.raycastTarget = false;
            CoverBackground.raycastTarget = false;
            ChapterBody.DOFade(BodyEndAnimationValue, BodyAnimationTime).SetUpdate(IgnoreTimeScale);
            MainButton.DOFade(BodyEndAnimationValue, BodyAnimationTime).SetUpdate(IgnoreTimeScale);
        }

        public void OnMainWindowTransitionOverFade() {
            // All three fades use a fixed 0.375 seconds with an InQuint ease; the fullscreen
            // object fades to fully transparent.
            BackgroundColorToFade.DOFade(BodyEndAnimationValue, 0.375f).SetUpdate(IgnoreTimeScale).SetEase(Ease.InQuint);
            CoverBackground.DOFade(BodyEndAnimationValue, 0.375f).SetUpdate(IgnoreTimeScale).SetEase(Ease.InQuint);
            FullscreenAnimationObject.DOFade(0, 0.375f).SetUpdate(IgnoreTimeScale).SetEase(Ease.InQuint);
        }

        public void HeaderFadeOut() {
            ChapterView.EnableInput();
            // Quests unblock after the same delay that precedes the header fade, and
            // RestoreDefault runs only after the fade completes.
            Invoke(nameof(UnblockQuests), DelayTimeBeforeFadeOut);
            ChapterHeader.DOFade(BodyEndAnimationValue, HeaderFadeOutTime).SetUpdate(IgnoreTimeScale).SetDelay(DelayTimeBeforeFadeOut)
                         .OnComplete(RestoreDefault);
        }

        void UnblockQuests() {
            QuestManager.GetState().QuestsBlocked = false;
        }
        
        public void RestoreDefault() {
            ChapterView.Hide();
            // A zero-duration DOScale snaps the scale to 1 at once.
            PositionToTransition.DOScale(1f, 0f).SetUpdate(IgnoreTimeScale);
            ChapterBody.alpha = 1;
            ChapterHeader.alpha = 1;
            MainButton.alpha = 1;
            BackgroundColorToFade.raycastTarget = true;
            CoverBackground.raycastTarget = true;
            DivImage.color = new Color32(255, 255, 255, 71);
            BackgroundColorToFade.color = Color.white;
            CoverBackground.color = Color.black;
            MainButton.interactable = true;
            FullscreenAnimationObject.alpha = 1;
            ChapterHeaderRect.localPosition = InitialHeaderPosition;
            // The button component stays non-interactable until step four's fade completes and
            // HandleButtonInteractable runs.
            MainButtonComponent.interactable = false;
        }

        public void MoveInAndFadeAnimationStepOne() {
            // The alphas are zeroed so that each later DOFade to 1 runs from invisible.
            ChapterHeader.alpha = 0;
            ChapterBodyObjective.alpha = 0;
            MainButton.alpha = 0;
            ChapterBodyText.alpha = 0;
            // The resting header position must be recorded before the From tween displaces the
            // header, because RestoreDefault puts it back there.
            InitialHeaderPosition = ChapterHeaderRect.localPosition;
            // From() makes the tween start at the given value and end at the current one, so the
            // header rises 50 units into place with x set to 0. A header at (0, 200) starts at (0,
            // 150) and arrives at (0, 200) after 1 second.
            ChapterHeaderRect.DOLocalMove(new Vector3(0, InitialHeaderPosition.y - 50), 1f).From().SetEase(Ease.OutQuad)
                .SetUpdate(IgnoreTimeScale).OnComplete(MoveInAndFadeAnimationStepTwo);
            ChapterHeader.DOFade(1f, 1f).SetUpdate(IgnoreTimeScale);
        }
        
        public void MoveInAndFadeAnimationStepTwo() {
            // Like step one, the body text rises 50 units from below into place, over 0.5 seconds.
            ChapterBodyTextRect.DOLocalMove(new Vector3(0, ChapterBodyTextRect.localPosition.y - 50), 0.5f).From()
                .SetUpdate(IgnoreTimeScale).OnComplete(MoveInAndFadeAnimationStepThree);
            ChapterBodyText.DOFade(1f, 0.5f).SetUpdate(IgnoreTimeScale);
        }
        
        public void MoveInAndFadeAnimationStepThree() {
            ChapterBodyObjectiveRect.DOLocalMove(new Vector3(0, ChapterBodyObjectiveRect.localPosition.y - 50), 0.5f).From()
                .SetUpdate(IgnoreTimeScale).OnComplete(AnimationStepFour);
            ChapterBodyObjective.DOFade(1f, 0.5f).SetUpdate(IgnoreTimeScale);
        }
        
        void AnimationStepFour() {
            // The text animation is marked finished on both paths. Only with autosave on and an
            // autosave queued does it return without step four, leaving the button to the
            // save-completed handler.
            if (IsAutoSaveOn() && SaveSlotsManager.GetState().HasQueuedAutoSave()) {
                TriggerFinishingOfTheTextDOAnim();
                return;
            }
            TriggerFinishingOfTheTextDOAnim();
            MoveInAndFadeAnimationStepFour();
        }

        void TriggerFinishingOfTheTextDOAnim() {
            PCWindowTransitionEffect.Instance.IsChapterTextDOAnimInProcess = false;
        }

        public void MoveInAndFadeAnimationStepFour() {
            // The button rises 50 units into place and keeps its own x, unlike the earlier steps,
            // which set x to 0.
            MainButtonRect.DOLocalMove(new Vector3(MainButtonRect.localPosition.x, MainButtonRect.localPosition.y - 50),0.5f).From()
                .SetUpdate(IgnoreTimeScale);
            MainButton.DOFade(1f, 0.5f).SetUpdate(IgnoreTimeScale).OnComplete(()=>HandleButtonInteractable());
        }

        public void HandleButtonInteractable() {
            MainButtonComponent.interactable = true;
        }
        
        private bool IsAutoSaveOn() {
            // A missing preference key counts as autosave off.
            if (!VMUserPrefsManager.HasKey(PCUserPrefsKeys.GameplayEnabledAutoSaves)) {
                return false;
            }
            // CheckIfAutoSavesAreEnabledInEditor returns true, so the result comes down to the
            // stored preference value.
            if (!CheckIfAutoSavesAreEnabledInEditor()) {
                return false;
            }
            return VMUserPrefsManager.GetValue(PCUserPrefsKeys.GameplayEnabledAutoSaves);
        }

        private bool CheckIfAutoSavesAreEnabledInEditor() {
            return true;
        }
    }
}
