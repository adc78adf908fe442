/*
 * Shows the tribe window for one tribe and switches it between its normal content and the leader
 * selection panel. Show finds the canvas on first use and keeps it disabled while the sub-views,
 * toggles and HUD buttons refresh, then enables it. Hide disables the canvas, raises EventOnHide,
 * clears the tribe and resets the sub-views. Set must run before the leader selection panel is
 * closed, because closing it calls Show again and then pushes the stored tribe back into the
 * stored view model.
 */
using System;
using PC.Citizens;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;
using VM.UI;
using Zenject;

namespace PC.UI
{
    public class PCUITribeWindow : PCUIViewExpanded, IView<PCCitizenTribeViewModel>
    {
        /// <summary>
        /// Stays null until Set, Setup or OpenTribePanel assigns it; Hide sets it back to null.
        /// </summary>
        public PCCitizenTribe Tribe
        {
            get; private set;
        }
        public event Action EventOnHide;
        [Inject] private PCUIHUDTribeButtonsView HUDTribeButtonsView;
        [SerializeField] private PCCitizenManagerViewModel CitizenManagerViewModel;
        [SerializeField] private PCUITribeViewNeeds IssuesView;
        [SerializeField] private ToggleGroup LeaderToggleGroup;
        [SerializeField] private MVVMBindCollection Collection;
        [SerializeField] private PCUIGenericButtons GenericViewButtons;
        [SerializeField] private PCUITribeViewTraitsView TraitsView;
        [SerializeField] public PCUITribeViewSkillUpgradePrompt SkillUpgradePrompt;
        [SerializeField] private PCUIBasicButton ChangeLeaderButton;
        [SerializeField] public PCUITribeWindowLeaderSelect LeaderSelect;
        [SerializeField] RectTransform TribeContent;

        [Inject] IUIController UIController;
        PCCitizenTribeViewModel ViewModel;

        Canvas MyCanvas;

        /// <summary>
        /// Calling Show while the window is already open only refreshes the content. Base Show and
        /// the telemetry call run only on the first opening.
        /// </summary>
        public override void Show()
        {
            if (MyCanvas == null) 
            { 
                MyCanvas = gameObject.GetComponent<Canvas>();
                MyCanvas.enabled = false;
            }

            if (!IsShown)
            {
                base.Show();
                CallPanelToggleEventInTelemetry("Tribe Panel",
                    true,
                    null,
                    null);
            }

            CitizenManagerViewModel.Set();
            SetTogglesActivity();
            SkillUpgradePrompt.Hide();
            LeaderSelect.Hide();
            ChangeLeaderButton.gameObject.SetActive(true);

            TribeContent.gameObject.SetActive(true);

            HUDTribeButtonsView.Refresh();

            MyCanvas.enabled = true;
        }

        /// <summary>
        /// If Show has never run, the canvas was never found, so Hide does nothing.
        /// </summary>
        public override void Hide()
        {
            if (!MyCanvas)
            {
                return;
            }

            MyCanvas.enabled = false;

            base.Hide();

            // Listeners run while Tribe still holds the tribe that was shown; it is cleared right
            // after.
            EventOnHide?.Invoke();
            Tribe = null;
            ResetView();

            CallPanelToggleEventInTelemetry("Tribe Panel",
                    false,
                    null,
                    null);
        }

        /// <summary>
        /// Runs on injection. It wires the generic buttons, the skill prompt, the traits view and
        /// the change-leader button, and registers the handler that restores the normal content
        /// when leader selection closes.
        /// </summary>
        [Inject]
        void Initialize()
        {
            GenericViewButtons.Initialize(this);
            SkillUpgradePrompt.Initialize(this);
            ChangeLeaderButton.Initialize(false);
            ChangeLeaderButton.SimpleClickAction += OpenLeaderSelect;
            LeaderSelect.EventHide += HideLeaderSelect;
            TraitsView.Initialize(this);
        }

        /// <summary>
        /// Returns null unless the leader selection panel is active in the hierarchy.
        /// </summary>
        public PCCitizenLeader GetSelectedLeaderCandidate()
        {
            if ( LeaderSelect.gameObject.activeInHierarchy)
            {
                return LeaderSelect.GetSelectedLeader();
            }
            return null;
        }

        /// <summary>
        /// Hides the change-leader button and the tribe content while the selection panel is up;
        /// HideLeaderSelect restores both through Show.
        /// </summary>
        void OpenLeaderSelect()
        {
            LeaderSelect.Show();
            ChangeLeaderButton.gameObject.SetActive(false);
            TribeContent.gameObject.SetActive(false);
        }
        void HideLeaderSelect()
        {
            Show();
            ViewModel.Set(Tribe);
        }

        public void SetCloseButtonInteractable(bool interactable) => GenericViewButtons.SetInteractable(interactable);        
        /// <summary>
        /// The tribe is stored before the view model, so both refer to the same tribe.
        /// </summary>
        public void Set(PCCitizenTribeViewModel viewModel)
        {
            Setup(viewModel.Tribe);
            ViewModel = viewModel;
        }
        public void Setup(PCCitizenTribe tribe) => Tribe = tribe;

        public override void ResetView()
        {
            base.ResetView();
            IssuesView.ClearCallbacks();
            TraitsView.ClearCallbacks();
        }

        /// <summary>
        /// Only the first leader toggle whose tribe matches is turned on, without notifying its
        /// listeners; after that the group no longer lets it be switched off. If no toggle matches,
        /// nothing changes, including allowSwitchOff.
        /// </summary>
        public void SetTogglesActivity()
        {
            var lt = LeaderToggleGroup.GetComponentsInChildren<PCUITribeLeaderToggle>();

            foreach (var l in lt)
            {
                if (l.Tribe == Tribe)
                {
                    l.GetComponent<VMMultiGraphicToggle>().SetIsOnWithoutNotify(true);
                    LeaderToggleGroup.allowSwitchOff = false;
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// The tribe is stored in every case, but the window opens only when active is true.
        /// </summary>
        public void OpenTribePanel(PCCitizenTribe tribe, bool active)
        {
            Tribe = tribe;
            if (active)
            {
                UIController.OpenTribeWindow(Tribe);
            }
        }
        public void ShowSkillUpgradePrompt(PCCitizenTribe tribe, PCCitizenSkill skill) => SkillUpgradePrompt.ShowPrompt(tribe, skill);
    }
}
