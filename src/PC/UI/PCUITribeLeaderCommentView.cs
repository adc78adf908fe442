/*
 * Shows a tribe leader's comment in the bottom toolbar and keeps the comment button indicator,
 * hook image and leader toggles in step with it. Timed snippets come from the leaders comments
 * manager through TryShow and ShowSnippet, which build the toolbar model, show the view and start
 * an auto-hide timer. Event and law comments come in through ShowEventComment and ShowLawComment,
 * called by the other leader handlers. Hide gives the active snippet back to the manager and
 * resets the hook, toggles and indicator. The fields Snippet, HidingCoroutine,
 * CurrentEventInstance, NoCommentForCurrentEvent and TriggeredByCommentButton carry state between
 * these calls. Initialize subscribes to the outside events and UnbindFromEventsAndCancelCoroutine
 * removes those subscriptions.
 */
using PC.Citizens;
using PC.GameEvents;
using PC.Hyperlinks;
using PC.ViewModels;

using Sirenix.OdinInspector;
using Sirenix.Utilities;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using VM.MVVM;
using VM.UI;

using Zenject;

namespace PC.UI
{
    public class PCUITribeLeaderCommentView : PCUIView
    {
        /// <summary>
        /// Show raises EventCommentShown with the tribe leader, and HideEventComment raises
        /// EventCommentHide. Hide raises EventCommentHide too, except when the comments history is
        /// open and it returns early.
        /// </summary>
        public UnityEvent<PCCitizenLeader> EventCommentShown = null;
        public UnityEvent<PCCitizenLeader> EventCommentHide = null;

        [SerializeField] [Required] private PCCitizenTribeViewModel TribeViewModel = null;
        [SerializeField] [Required] private PCCitizenTribeLeaderViewModel TribeLeaderViewModel = null;
        [SerializeField] [Required] private Animator CommentButtonIndicator = null;

        [Inject] private PCCitizenLeadersCommentsManager LeadersCommentsManager = null;
        [Inject] private IUIController UIController = null;
        [Inject] private PCUILawTreeManager LawTree = null;
        [Inject] private PCDefaults Defaults = null;
        [Inject] private IGameManager GameManager = null;
        [Inject] private PCInput.IInputManager InputManager = null;
        [Inject] private PCCoroutineManager CoroutineManager = null;
        [Inject] private PCGameEventsManager GameEventManager = null;
        [Inject] protected PCUIBackgroundBlurController BackgroundBlurController = null;
        [Inject] protected PCUIBottomToolbarController BottomToolbarController = null;

        [FoldoutGroup("Simple UnityEvents")][SerializeField][Required] private VM.VMEventVoid EventCloseCommentClicked = null;
        [FoldoutGroup("Simple UnityEvents")] public VM.VMEventVoid AudioEventCommentShown = null;
        [FoldoutGroup("Simple UnityEvents")][SerializeField][Required] private VM.VMEventVoid PCUILeaderCommentHidden = null;

        [FoldoutGroup("Scene references")][SerializeField][Required] private Image HookImage = null;

        [FoldoutGroup("Scene references")][ListDrawerSettings(ShowFoldout = false)][SerializeField] [Required] private List<VMMultiGraphicToggle> LeaderToggles = null;

        [FoldoutGroup("Outward Events")] public PCUIEventPCCitizenLeader EventTriggerLeaderForLawComment = null;
        [FoldoutGroup("Outward Events")] public PCUIEventPCCitizenLeader EventTriggerLeaderForEventComment = null;

        [FoldoutGroup("Outward Events")] public PCUIEventPCCitizenLeaderRectTransform EventRegisterLeaderWithItsHookPosition = null;
        [FoldoutGroup("Outward Events")] public PCUIEventPCCitizenLeaderRectTransform EventCheckHoveredLeaderCommentOwnerAndSendHookTransform = null;

        /// <summary>
        /// The snippet this view last showed. ClearSnippet compares it with the manager's active
        /// snippet, so this view only clears its own snippet, or clears when none is active.
        /// </summary>
        private PCCitizenLeadersCommentSnippet Snippet = null;
        private bool Initialized = false;
        /// <summary>
        /// True when there is no leader or the leader has no advice for the last non-silent event.
        /// OnCommentButtonClick uses it to choose between asking for an event comment and resetting
        /// the toggles.
        /// </summary>
        private bool NoCommentForCurrentEvent = false;
        /// <summary>
        /// Set by OnCommentButtonClick and read and cleared by the next Show. It lets the shown
        /// sound play even while the law tree is open.
        /// </summary>
        private bool TriggeredByCommentButton = false;
        /// <summary>
        /// The last non-silent activated event. ToggleEventWindowActive uses it to recheck for
        /// advice when an event window opens.
        /// </summary>
        private PCGameEventInstance CurrentEventInstance = null;

        /// <summary>
        /// The pending auto-hide call. Every path cancels it before scheduling a new one, so at
        /// most one timer is pending.
        /// </summary>
        private Coroutine HidingCoroutine = null;
        public bool IsEventWindowActive => UIController.EventWindowActive();

        /// <summary>
        /// Zenject calls this after injection. The Initialized flag stops a second call from
        /// subscribing twice, and a null TribeViewModel skips all setup.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            if (TribeViewModel == null || Initialized)
                return;

            Initialized = true;
            TriggeredByCommentButton = false;
            LeadersCommentsManager.GetState().EventNonSerializedCommentSnippetActivationChanged += TryShow;
            GameEventManager.GetState().EventGameEventActivated += SetCurrentEventAndRefreshSelectables;
            BottomToolbarController.ContextCommentsManager.EventHideInGameLeaderCommentForEventStart += HandleEventHideInGameLeaderCommentForEventStart;

            // Snippet is nulled before Hide, so ClearSnippet clears the manager's active snippet
            // only if none is active and does not remove another view's snippet.
            if (IsShown)
            {
                Snippet = null;
                Hide();
            }

            // The first show attempt waits until the game is ready to play, or runs at once if it
            // already is.
            if (!GameManager.IsGameReadyToPlay())
                GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
            else
                OnGameReadyToPlay();

            if (BackgroundBlurController)
            {
                // Removing the handler before adding it leaves exactly one subscription.
                BackgroundBlurController.ScreenCaptureBeginEvent -= OnScreenCaptureBegin;
                BackgroundBlurController.ScreenCaptureBeginEvent += OnScreenCaptureBegin;
            }
        }

        private void OnScreenCaptureBegin()
        {
            if (IsShown)
                Hide();
        }

        private void HandleEventHideInGameLeaderCommentForEventStart()
        {
            if (IsShown)
                Hide();
        }

        private void OnGameReadyToPlay()
        {
            // Drops this handler if it was reached through EventGameReadyToPlay.
            GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);

            // If the tribe is not bound yet, the first show waits for the view model to change.
            // FirstTryShow then unsubscribes itself.
            if (TribeViewModel.Tribe.SafeIsUnityNull())
                TribeViewModel.EventViewModelChanged += FirstTryShow;

            else FirstTryShow();
        }

        private void SetCurrentEventAndRefreshSelectables(PCGameEventInstance eventInstance)
        {
            // Silent events are ignored entirely: they neither become current nor change the
            // indicator.
            if(eventInstance.HubAsset.Data.Silent) return;
            CurrentEventInstance = eventInstance;
            CheckEventForCommentsAndActivateIndicator(eventInstance);
        }

        private void CheckEventForCommentsAndActivateIndicator(PCGameEventInstance eventInstance)
        {
            // A missing leader counts as having no comment, and the indicator is shown and
            // animated only when advice exists.
            NoCommentForCurrentEvent = !TribeLeaderViewModel.Leader
                                       || TribeLeaderViewModel.Leader.IsThereAnyAdvices(eventInstance) == false;

            var indicatorActive = !NoCommentForCurrentEvent;
            CommentButtonIndicator.gameObject.SetActive(indicatorActive);
            if (indicatorActive) CommentButtonIndicator.Play("CommentIconAnimation");
        }

        /// <summary>
        /// Keeps the texts of every advice whose Level equals the first advice's Level. For
        /// example, levels [2, 2, 1] give the first two texts. A null or empty result gives an
        /// empty list.
        /// </summary>
        private List<string> GetFavoredAdvices()
        {
            var advices = TribeLeaderViewModel.Leader.GiveAdvicesAbout(BottomToolbarController.ContextCommentsManager.ProvideCurrentEventInstance);

            if (advices is null || advices.Count <= 0)
                return new List<string>();

            var level = advices[0].Level;

            return advices.Where(advice => advice.Level == level).Select(advice => advice.Text).ToList();
        }
        
        /// <summary>
        /// Joins the favored advice texts with newlines, so ["A", "B"] becomes "A" + NewLine + "B".
        /// With no advice the result is "", which ShowEventComment takes to mean there is nothing
        /// to show.
        /// </summary>
        private string GetAdviceText()
        {
            string advice = "";

            int i = 0;
            foreach (string adv in GetFavoredAdvices())
            {
                if (i > 0)
                    advice += System.Environment.NewLine;
                advice += adv;
                i++;
            }

            return advice;       
        }       

        /// <summary>
        /// Runs once, on game ready or on the first view model change, and shows only if the
        /// manager already holds an active snippet.
        /// </summary>
        private void FirstTryShow()
        {
            TribeViewModel.EventViewModelChanged -= FirstTryShow;
            PCCitizenLeadersCommentSnippet snippet = LeadersCommentsManager.GetState().GetActiveSnippet();
            TryShow(snippet != null);
        }

        private void TryShow(bool activated)
        {
            // Only activation triggers a show; deactivation is ignored.
            if (!activated)
                return;

            PCCitizenLeadersCommentSnippet snippet = LeadersCommentsManager.GetState().GetActiveSnippet();

            if (snippet == null)
                return;

            // While any window other than tribes and relations is open, the snippet goes back to
            // the manager's queue. A snippet for a different tribe is left alone by this view.
            if (UIController.AnyWindowActive() && !UIController.TribesAndRelationsActive())
            {
                LeadersCommentsManager.GetState().AddSnippetBackToQueue(snippet);
            }
            else if (TribeViewModel.Tribe == snippet.Tribe)
            {
                ShowSnippet(snippet);
            }
        }

        private void ShowSnippet(PCCitizenLeadersCommentSnippet snippetToShow)
        {
            // Shows only if the snippet is still the manager's active one when this runs.
            if (snippetToShow == LeadersCommentsManager.GetState().GetActiveSnippet())
            {
                Snippet = snippetToShow;

                SetLeaderCommentModel(Snippet.Text);
                Show();

                // Restarts the timer so the comment hides after SecondsPerCommentSnippet, with the
                // hidden sound event.
                CoroutineManager.CancelCoroutine(HidingCoroutine);
                HidingCoroutine = CoroutineManager.DelayedCall(Defaults.SecondsPerCommentSnippet, HideWithProperSound, true);

                RefreshHyperlink();
            }
        }

        private void HideWithProperSound()
        {
            if (PCUILeaderCommentHidden != null)
                PCUILeaderCommentHidden.Invoke();
            Hide();
        }

        /// <summary>
        /// Returns false and shows nothing when the advice text is empty. Unlike ShowSnippet it
        /// hides the hyperlink container and starts no auto-hide timer.
        /// </summary>
        public bool ShowEventComment()
        {
            string adviceText = GetAdviceText();
            if (adviceText == "") return false;
            SetLeaderCommentModel(adviceText);
            BottomToolbarController.HyperlinkContainer.gameObject.SetActive(false);
            Show();
            return true;
        }

        /// <summary>
        /// Always returns true. The auto-hide for law comments is scheduled by the law comment
        /// handler, not here.
        /// </summary>
        public bool ShowLawComment(string lawComment)
        {
            SetLeaderCommentModel(lawComment);
            BottomToolbarController.HyperlinkContainer.gameObject.SetActive(false);
            Show();
            
            return true;
        }

        /// <summary>
        /// Unlike Hide, this leaves the manager's active snippet and the timer alone and ignores
        /// the comments history. It always re-enables and replays the indicator animation.
        /// </summary>
        public void HideEventComment()
        {
            EventCommentHide?.Invoke(TribeViewModel.TribeLeader);
            
            HookImage.enabled = false;

            SetLeaderTogglesAndRefreshState(false);

            CommentButtonIndicator.enabled = true;
            CommentButtonIndicator.Play("CommentIconAnimation");

            base.Hide(); //Don't invoke EventWasHidden in the override of this method.
        }

        /// <summary>
        /// The hyperlink container is visible only when the snippet's source comment names a
        /// building. Setup is skipped when that building's hyperlink data has a null key.
        /// </summary>
        private void RefreshHyperlink()
        {
            var building = Snippet.SourceComment.HyperlinkBuilding;

            BottomToolbarController.HyperlinkContainer.gameObject.SetActive(building);

            var link = !building ? new KeyValuePair<PCHyperlinkAsset, string>() : building.GetHyperlinkData();

            if (link.Key == null) return;

            BottomToolbarController.Hyperlink.SetupHyperlink(link.Key, link.Value);
        }

        /// <summary>
        /// Clears the snippet and the indicator first. If the comments history is open, only the
        /// base hide runs, leaving the hook, toggles and indicator animation as they were.
        /// </summary>
        public override void Hide()
        {
            ClearSnippet();

            HideCommentIndicatorIfInGame();

            if (BottomToolbarController.GetIsCommentsHistoryActiveSelf())
            {
                base.Hide(); //Don't invoke EventWasHidden in the override of this method.
                return;
            }
      
            EventCommentHide?.Invoke(TribeViewModel.TribeLeader);
            
            HookImage.enabled = false;

            SetLeaderTogglesAndRefreshState(false);
            
            base.Hide(); //Don't invoke EventWasHidden in the override of this method.

            //Different conditions from indicator hiding
            CommentButtonIndicator.enabled = true;
            // The animation is replayed only when the indicator is active in the hierarchy.
            if(CommentButtonIndicator.gameObject.activeInHierarchy)
                CommentButtonIndicator.Play("CommentIconAnimation");
        }

        /// <summary>
        /// Hide is skipped while the game reloads or quits.
        /// </summary>
        protected override void OnDestroy()
        {
            if (TribeViewModel)
                TribeViewModel.EventViewModelChanged -= FirstTryShow;

            if(!PCGameController.gameReloadingOrQuitting)
                Hide();

            UIController = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Cancels the timer and clears the manager's active snippet only when none is active or it
        /// is this view's. A snippet activated for another view in the meantime stays active.
        /// </summary>
        private void ClearSnippet()
        {
            PCCitizenLeadersCommentSnippet snippet = LeadersCommentsManager.GetState().GetActiveSnippet();

            CoroutineManager.CancelCoroutine(HidingCoroutine);

            if (snippet == null || snippet == Snippet)
                LeadersCommentsManager.GetState().ClearActiveSnippet();
        }

        /// <summary>
        /// Restarts the timer at half the normal length, for example 10 s becomes 5 s. It calls
        /// Hide rather than HideWithProperSound, so the hidden sound event does not fire.
        /// </summary>
        public void ResetHidingCoroutine()
        {
            if (!IsShown)
                return;

            CoroutineManager.CancelCoroutine(HidingCoroutine);
            HidingCoroutine = CoroutineManager.DelayedCall(Defaults.SecondsPerCommentSnippet / 2, Hide, true);
        }

        //Invoked from methods that bind the visualisation, they guarantee comment is in right context.
        public override void Show()
        {
            // The shown sound plays when the law tree is closed, or when the comment came from the
            // comment button.
            EventCommentShown?.Invoke(TribeViewModel.TribeLeader);

            if (!LawTree.IsShown || TriggeredByCommentButton)
                AudioEventCommentShown.Invoke();

            TriggeredByCommentButton = false;
            
            // The indicator Animator is disabled while the comment is shown; Hide and
            // HideEventComment enable it again.
            CommentButtonIndicator.enabled = false;
            HookImage.enabled = true;
            SetLeaderTogglesAndRefreshState(true);

            // Do not activate the indicator if the law tree window or an event window is active
            if(!LawTree.IsShown && !IsEventWindowActive)
            {
                CommentButtonIndicator.gameObject.SetActive(true);
                CommentButtonIndicator.Play("CommentIconAnimation");
            }
            
            // The hook and toggles are updated before base.Show, so listeners see the final state.
            base.Show();
        }

        /// <summary>
        /// Undoes Initialize's subscriptions and the ready-to-play handler. Initialized stays true,
        /// so a later Initialize call will not subscribe again.
        /// </summary>
        public void UnbindFromEventsAndCancelCoroutine()
        {
            GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;

            if (GameEventManager)
                GameEventManager.GetState().EventGameEventActivated -= SetCurrentEventAndRefreshSelectables;

            if (LeadersCommentsManager)
                LeadersCommentsManager.GetState().EventNonSerializedCommentSnippetActivationChanged -= TryShow;
        
            if(BottomToolbarController.ContextCommentsManager)
                BottomToolbarController.ContextCommentsManager.EventHideInGameLeaderCommentForEventStart -= HandleEventHideInGameLeaderCommentForEventStart;
           
            if (BackgroundBlurController)
                BackgroundBlurController.ScreenCaptureBeginEvent -= OnScreenCaptureBegin;

            CoroutineManager.CancelCoroutine(HidingCoroutine);
        }

        /// <summary>
        /// Closing the event window hides the indicator. Opening it recomputes the indicator from
        /// the last non-silent event, and does nothing if there was none.
        /// </summary>
        public void ToggleEventWindowActive(bool active)
        {
            if (!active)
            {
                CommentButtonIndicator.gameObject.SetActive(false);
                return;
            }
            
            if (CurrentEventInstance != null)
                CheckEventForCommentsAndActivateIndicator(CurrentEventInstance);
        }

        public void InvokeEventCloseCommentClicked()
        {
            EventCloseCommentClicked?.Invoke();
        }

        /// <summary>
        /// Clearing the active snippet first stops a queued snippet from replacing the requested
        /// comment. The click then closes an open comment, or asks for an event comment, or a law
        /// comment when the active node has a law, or otherwise a tribe comment from the manager.
        /// </summary>
        public void OnCommentButtonClick()
        {
            TriggeredByCommentButton = true;
            LeadersCommentsManager.GetState().ClearActiveSnippet();
            InputManager.DeselectAnyUiComponent();
            if (IsShown)
            {
                if (PCUILeaderCommentHidden != null)
                    PCUILeaderCommentHidden.Invoke();
                InvokeEventCloseCommentClicked();
                return;
            }

            if (IsEventWindowActive)
            {
                //Tribe has an advice for current event selection, show comment + invoke EventTriggerLeaderForEventComment
                if (!NoCommentForCurrentEvent)
                {
                    EventTriggerLeaderForEventComment?.Invoke(TribeLeaderViewModel.Leader);
                }
                else ResetLeaderToggleToDefaultVisualState();

                return;
            }

            if (LawTree.IsShown)
            {
                if (!LawTree.GetLawFromActiveNode())
                {
                    ResetLeaderToggleToDefaultVisualState();
                    return;
                }

                EventTriggerLeaderForLawComment?.Invoke(TribeLeaderViewModel.Leader);

                return;
            }
            LeadersCommentsManager.GetState().TriggerTribeComment(TribeViewModel.Tribe);
        }

        private void ResetLeaderToggleToDefaultVisualState()
        {
            SetLeaderTogglesAndRefreshState(false);
        }

        /// <summary>
        /// Returns at the first toggle already in the requested state, so later toggles are not
        /// visited. For example, states [off, on, off] with active true end as [on, on, off].
        /// </summary>
        private void SetLeaderTogglesAndRefreshState(bool active)
        {
            foreach (var toggle in LeaderToggles)
            {
                if (toggle.isOn == active)
                    return;

                toggle.SetIsOnWithoutNotifyAndRefreshVisualState(active);
            }
        }

        /// <summary>
        /// Hides this view first, then lets the manager hide its comment and trigger the next one
        /// from the queue.
        /// </summary>
        public void HideCommentAndResetNextCommentTimer()
        {
            Hide();
            LeadersCommentsManager.GetState().HideCommentAndTriggerNextFromQueue();
        }

        /// <summary>
        /// Publishes the leader and the hook's RectTransform only when the given id matches this
        /// tribe leader's ActorID.
        /// </summary>
        public void CheckLeaderIdAndSetHookVisibility(string leaderId)
        {
            if (!TribeViewModel || !TribeViewModel.Tribe)
                return;

            var leaderIdCheckedAgainst = TribeViewModel.TribeLeader.ActorID;
            if (leaderId == leaderIdCheckedAgainst)
            {
                EventCheckHoveredLeaderCommentOwnerAndSendHookTransform?.Invoke(new System.Tuple<PCCitizenLeader, RectTransform>(TribeViewModel.TribeLeader, HookImage.gameObject.GetComponent<RectTransform>()));
            }
        }
        
        /// <summary>
        /// Hides when the given leader is not this tribe's leader. With an event window open it
        /// uses HideEventComment, which leaves the snippet and timer untouched.
        /// </summary>
        public void CheckLeaderAndSetHookVisibility(PCCitizenLeader leader)
        {
            if (!TribeViewModel || !TribeViewModel.Tribe)
                return;

            var leaderIdCheckedAgainst = TribeViewModel.TribeLeader.ActorID;
            if (leader.ActorID != leaderIdCheckedAgainst)
            {
                if (IsEventWindowActive)
                {
                    HideEventComment();
                }
                else Hide();
            }
        }

        private void SetLeaderCommentModel(string content)
        {
            var model = new PCCitizenLeaderCommentModel();

            var colorHTMLString = $"#{ColorUtility.ToHtmlStringRGB(TribeViewModel ? TribeViewModel.Tribe.MainColor : TribeLeaderViewModel.TribeColor)}";

            // Each field prefers TribeViewModel and falls back to TribeLeaderViewModel when that
            // is unset. The name is wrapped in bold rich-text tags.
            var leaderName = TribeViewModel ? TribeViewModel.TribeLeader.Name : TribeLeaderViewModel.Leader.Name;
            var leaderNameFormatted = $"<b>{leaderName}</b>";


            model.LeaderComment = content;
            model.LeaderName = leaderNameFormatted;
            model.TribeEmblemIcon = TribeViewModel ? TribeViewModel.Tribe.EmblemIcon : TribeLeaderViewModel.Tribe.EmblemIcon;
            model.LeaderId = TribeViewModel ? TribeViewModel.TribeLeader.ActorID : TribeLeaderViewModel.Leader.ActorID;
            BottomToolbarController.SetLeaderCommentModel(model);
        }

        public void InvokeEventRegisterLeaderWithItsHookPosition()
        {
            EventRegisterLeaderWithItsHookPosition?.Invoke(new System.Tuple<PCCitizenLeader, RectTransform>(TribeViewModel.TribeLeader, HookImage.gameObject.GetComponent<RectTransform>()));
        }

        /// <summary>
        /// The indicator stays visible while the law tree or an event window is open.
        /// </summary>
        private void HideCommentIndicatorIfInGame()
        {
            if(LawTree.IsShown || IsEventWindowActive) return;
            CommentButtonIndicator.gameObject.SetActive(false);
        }

        /// <summary>
        /// While the comment is shown, the indicator is kept on hover exit.
        /// </summary>
        public void OnHoverExit()
        {
            if (IsShown) return;
            HideCommentIndicatorIfInGame();
        }
        
        /// <summary>
        /// The indicator is shown on hover only when no law tree or event window is open and no
        /// comment is visible.
        /// </summary>
        public void OnHoverEnter()
        {
            // Do not activate the indicator if the law tree window or an event window is active
            if(LawTree.IsShown || IsEventWindowActive) return;
            if (IsShown) return;
            CommentButtonIndicator.gameObject.SetActive(true);
            CommentButtonIndicator.Play("CommentIconAnimation");
        }

        //To compensate not playing on awake with Mecanim disabled.
        public override void OnEnable()
        {
            // Replays the indicator animation if its object is active.
            base.OnEnable();
            
            //Replay if active
            if(CommentButtonIndicator.gameObject.activeSelf)
                CommentButtonIndicator.Play("CommentIconAnimation");
        }
    }
}
