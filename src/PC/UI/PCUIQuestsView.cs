/*
 * Window that shows one quest instance. Setup stores the instance, refreshes the hyperlink and
 * shows the window if it is hidden. OnShowQuestInstanceView acts as a toggle: asking for the
 * instance already shown hides the window, and any other instance replaces it. Show subscribes to
 * the close-quests input and raises the opened event. Hide unsubscribes, raises the closed event
 * and forgets the instance.
 */
using PC.Hyperlinks;
using PC.Laws;
using PC.Quests;
using PC.ViewModels;
using UnityEngine;

namespace PC.UI
{
    public class PCUIQuestsView : PCUIViewExpanded
    {
        #region Inspector Fields

        [SerializeField] private PCUIHyperlink Hyperlink;
        [SerializeField] private PCHyperlinkAsset HyperlinkAsset;

        #endregion

        #region Fields

        private PCQuestInstance QuestInstance;

        #endregion

        #region Inspector Fields

        [SerializeField] private VM.VMEventVoid EventQuestWindowClosed;
        [SerializeField] private VM.VMEventVoid EventQuestWindowOpened;

        #endregion

        #region Injects
        [Zenject.Inject] private IUIController UIController;

        #endregion

        #region Methods

        public void Setup(PCQuestInstance questInstance)
        {
            // The content is refreshed before showing, so the window opens with the new quest
            // already linked.
            RefreshQuestInstance(questInstance);

            if (!IsShown)
            {
                Show();
            }
        }

        /// <summary>
        /// Drops every reference held by this view before the base teardown.
        /// </summary>
        public override void Uninstall()
        {
            Hyperlink = null;
            HyperlinkAsset = null;
            QuestInstance = null;
            EventQuestWindowClosed = null;
            EventQuestWindowOpened = null;
            UIController = null;
            base.Uninstall();
        }

        public void RefreshQuestInstance(PCQuestInstance questInstance)
        {
            QuestInstance = questInstance;
            Refresh();
        }

        public override void Show()
        {
            // Removing before adding keeps a single subscription when Show is called on a window
            // that is already shown.
            InputManager.EventCloseQuestsButtonDown -= OnCloseQuestWindowButtonDown;
            InputManager.EventCloseQuestsButtonDown += OnCloseQuestWindowButtonDown;

            EventQuestWindowOpened?.Invoke();

            base.Show();
        }

        public override void Hide()
        {
            InputManager.EventCloseQuestsButtonDown -= OnCloseQuestWindowButtonDown;

            EventQuestWindowClosed?.Invoke();

            // Clearing the instance means that asking again for the quest just closed reopens it
            // instead of toggling it shut.
            QuestInstance = null;
            base.Hide();
        }

        #endregion

        #region Private Methods

        private void Refresh()
        {
            // The hyperlink is set only for promise quests that request a law, and only when both
            // hyperlink references are present. Otherwise it keeps its previous setup.
            if (QuestInstance && QuestInstance.Quest.IsPromiseQuest && QuestInstance.Quest.RequestedLaw && Hyperlink && HyperlinkAsset)
            {
                Hyperlink.SetupHyperlink(HyperlinkAsset, QuestInstance.Quest.RequestedLaw.GetId());
            }
        }

        private void OnCloseQuestWindowButtonDown()
        {
            // The close input is ignored while an onboarding window is active.
            if (IsShown && !UIController.OnboardingWindowActive())
            {
                Hide();
            }
        }

        #endregion

        #region Events

        public void OnShowQuestInstanceView(PCQuestInstance questInstance)
        {
            if (QuestInstance == questInstance)
            {
                Hide();
            }
            else
            {
                Setup(questInstance);
            }
        }

        public void OnShowQuestWindow()
        {
            if (!IsShown)
                Show();
            else
                Hide();
        }

        #endregion
    }
}
