/*
 * Connects the toolbar's toggle buttons to the windows and map views they open: law tree, tech
 * tree, districts (cluster or filter view), tribe info, tribe relations, scavenge/explore and road
 * building. Control runs two ways. A click raises a toggle's OnValueChangedAction, whose handler
 * shows or hides a view. A view or manager event flows back into a WithoutNotify handler, which
 * sets the toggle with SetIsOnWithoutNotify so no second show or hide is triggered. Keyboard
 * shortcuts take a third path that checks content locks and window animation first.
 * LastActiveToggle records the toggle of the window currently open; Initialize must run before
 * use, and OnDestroy removes the subscriptions.
 */
using PC.Citizens;
using PC.ContentLock;
using PC.Logistics;
using PC.PCInput;
using PC.SaveLoad;
using PC.TerrainGrid;
using PC.UI.ContentLock;
using PC.ViewModels;
using System.Linq;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Toggles and event assets are assigned in the scene, while managers and views come from
    /// Zenject; Initialize dereferences the injected fields, so it needs injection to be finished.
    /// </summary>
    public class PCUIGameFunctionsToolbar : MonoBehaviour
    {
        [SerializeField] PCUIBasicToggle TribeInfoWindowToggle;
        [SerializeField] PCUIBasicToggle LawTreeViewToggle;
        [SerializeField] PCUIBasicToggle TechTreeViewToggle;
        [SerializeField] PCUIBasicToggle ScavengeOrExploreToggle;
        [SerializeField] PCUIScavengeOrExploreHandler ScavengeOrExploreHandler;
        [SerializeField] PCUIBasicToggle RoadBuildingToggle;
        [SerializeField] PCUIBasicToggle DistrictsViewToggle;
        [SerializeField] PCUIBasicToggle TribeRelationsViewToggle;
        /// <summary>
        /// Event assets that open and close the tribe relations window; the close event also serves
        /// when the tribe info toggle is switched off.
        /// </summary>
        [SerializeField] VM.VMEventVoid OpenTribeRelationsViewEvent;
        [SerializeField] VM.VMEventVoid CloseTribeRelationsViewEvent;
        [SerializeField] PCCoreEventTribeParameter OpenTribeInfoWindowWithDefaultTribe;

        /// <summary>
        /// Raised whenever the districts view, scavenge/explore or tribe info is turned on.
        /// </summary>
        [SerializeField] VM.VMEventVoid SwitchToTribesOnTollbar;

        [Inject] PCUILawTreeManager LawTreeManager;
        [Inject] PCUITechTreeManager TechTreeManager;
        [Inject] IUIController UIController;
        [Inject] PCCitizenManager CitizenManager;
        [Inject] PCUITribesInfoAndRelationsView TribesRelationsView;

        /// <summary>
        /// Resolved on first access to Value; Initialize reads Value, so both views are resolved
        /// there.
        /// </summary>
        [Inject(Id = EViewType.Clusters)] Zenject.LazyInject<IView> ViewClusters;
        [Inject(Id = EViewType.NeedsFilter)] Zenject.LazyInject<IView> ViewFilters;

        [Inject] PCClusterManager ClusterManager;
        [Inject] PCSaveSlotsManager SaveSlotsManager;
        [Inject] IInputManager InputManager;
        [Inject] PCContentLockManager ContentLockManager;
        [Inject] PCUIClustersView ClusterView;
        [InjectOptional] protected PCTerrainGridSelectionController SelectionController;
        [SerializeField] PCBottomRightToolbarViewModel ButtonsViewModel;

        [SerializeField] VM.VMEventVoid OpenTribeInfoWindow;
        private PCLogisticRoad LogisticRoadToBuild = null;
        [SerializeField] PCWorldViewStructureViewModel RoadButtonViewModel;

        /// <summary>
        /// Remembers that the tribe info toggle was on, so it keeps following ToggleView while the
        /// change-leader window is shown in its place.
        /// </summary>
        [SerializeField] private bool WasTribeInfoActive;
        [SerializeField] private bool WasTribeRelationsActive;

        /// <summary>
        /// Toggle of the window currently open, or null when none is tracked; set and cleared by
        /// the WithoutNotify handlers.
        /// </summary>
        private PCUIBasicToggle LastActiveToggle;

        /// <summary>
        /// Most subscriptions are removed before being added, so they stay single on a repeat call;
        /// the manager ToggleView, content-changed and animation-blocked handlers are added without
        /// removal, so each extra call adds them again.
        /// </summary>
        public void Initialize()
        {
            // The save state is only read once the UI is revealed; see InitializeToolbarState.
            UIController.EventUiRevealedOnStart += InitializeToolbarState;

            DistrictsViewToggle.Initialize();
            TechTreeViewToggle.Initialize();
            LawTreeViewToggle.Initialize();
            TribeRelationsViewToggle.Initialize();
            ScavengeOrExploreToggle.Initialize();
            TribeInfoWindowToggle.Initialize();
            RoadBuildingToggle.Initialize();

            DistrictsViewToggle.OnValueChangedAction -= ClusterViewToggled;
            DistrictsViewToggle.OnValueChangedAction += ClusterViewToggled;

            TribeInfoWindowToggle.OnValueChangedAction -= TribeInfoWindowToggled;
            TribeInfoWindowToggle.OnValueChangedAction += TribeInfoWindowToggled;

            TribeRelationsViewToggle.OnValueChangedAction -= TribeRelationsViewToggled;
            TribeRelationsViewToggle.OnValueChangedAction += TribeRelationsViewToggled;

            ScavengeOrExploreToggle.OnValueChangedAction -= ScavengeOrExploreToggled;
            ScavengeOrExploreToggle.OnValueChangedAction += ScavengeOrExploreToggled;

            // Both the cluster view and the filter view drive the one districts toggle, because
            // either of them being open counts as districts being shown.
            ViewClusters.Value.EventHide -= ClusterViewHideWithoutNotify;
            ViewClusters.Value.EventHide += ClusterViewHideWithoutNotify;

            ViewClusters.Value.EventShow -= ClusterViewShowWithoutNotify;
            ViewClusters.Value.EventShow += ClusterViewShowWithoutNotify;

            ViewFilters.Value.EventHide -= ClusterViewHideWithoutNotify;
            ViewFilters.Value.EventHide += ClusterViewHideWithoutNotify;

            ViewFilters.Value.EventShow -= ClusterViewShowWithoutNotify;
            ViewFilters.Value.EventShow += ClusterViewShowWithoutNotify;

            TechTreeViewToggle.OnValueChangedAction -= TechTreeViewToggled;
            TechTreeViewToggle.OnValueChangedAction += TechTreeViewToggled;
            TechTreeManager.ToggleView += TechTreeViewToggleWithoutNotify;

            LawTreeViewToggle.OnValueChangedAction -= LawTreeViewToggled;
            LawTreeViewToggle.OnValueChangedAction += LawTreeViewToggled;
            LawTreeManager.ToggleView += LawTreeViewToggleWithoutNotify;

            // Both handlers listen to the same event; each checks which window variant is enabled,
            // so only the matching toggle changes.
            TribesRelationsView.ToggleView += TribeRelationsViewToggleWithoutNotify;
            TribesRelationsView.ToggleView += TribeInfoWindowToggleWithoutNotify;
            TribesRelationsView.EventViewContentChanged += TribeRelationsViewContentChangedHandler;

            // ClusterViewShow sets the toggle with notification, so a show request from the
            // cluster state goes through ClusterViewToggled like a click.
            ClusterManager.GetState().EventNonSerializedClusterViewShowRequested -= ClusterViewShow;
            ClusterManager.GetState().EventNonSerializedClusterViewShowRequested += ClusterViewShow;

            ScavengeOrExploreHandler.Initialize();

            InputManager.EventToggleLawTreeButtonDown -= OnToggleLawTreeButtonDown;
            InputManager.EventToggleLawTreeButtonDown += OnToggleLawTreeButtonDown;

            InputManager.EventToggleTechTreeButtonDown -= OnToggleTechTreeButtonDown;
            InputManager.EventToggleTechTreeButtonDown += OnToggleTechTreeButtonDown;

            InputManager.EventToggleDistrictsButtonDown -= OnToggleDistrictsButtonDown;
            InputManager.EventToggleDistrictsButtonDown += OnToggleDistrictsButtonDown;

            InputManager.EventToggleClanSummaryButtonDown -= OnToggleClanSummaryButtonDown;
            InputManager.EventToggleClanSummaryButtonDown += OnToggleClanSummaryButtonDown;

            InputManager.EventToggleClanRelationsButtonDown -= OnToggleClanRelationsButtonDown;
            InputManager.EventToggleClanRelationsButtonDown += OnToggleClanRelationsButtonDown;

            // The content lock component is optional. When the relations button unlocks, the view
            // model is refreshed once and the handler then unbinds itself.
            var contentLock = TribeRelationsViewToggle.GetComponent<PCUISelectableContentLock>();

            if (contentLock)
            {
                contentLock.EventSelectableUnlocked -= ForceRefreshButtonsViewModel;
                contentLock.EventSelectableUnlocked += ForceRefreshButtonsViewModel;
            }

            // When a click is blocked by a window animation, RefreshLastActiveToggle puts the
            // check mark back on the toggle of the window that is still open.
            TechTreeViewToggle.EventActionBlockedByWindowAnimation += RefreshLastActiveToggle;
            LawTreeViewToggle.EventActionBlockedByWindowAnimation += RefreshLastActiveToggle;
            DistrictsViewToggle.EventActionBlockedByWindowAnimation += RefreshLastActiveToggle;
            TribeRelationsViewToggle.EventActionBlockedByWindowAnimation += RefreshLastActiveToggle;
            TribeInfoWindowToggle.EventActionBlockedByWindowAnimation += RefreshLastActiveToggle;
            ScavengeOrExploreToggle.EventActionBlockedByWindowAnimation += RefreshLastActiveToggle;
            RoadBuildingToggle.EventActionBlockedByWindowAnimation += RefreshLastActiveToggle;
        }

        /// <summary>
        /// Does nothing when no window toggle is tracked; the test uses Unity's object null check.
        /// </summary>
        private void RefreshLastActiveToggle()
        {
            if (LastActiveToggle)
            {
                LastActiveToggle.Toggle.SetIsOnWithoutNotify(true);
            }
        }

        /// <summary>
        /// Runs once: it unsubscribes itself, then hides the scavenge notification if scavenge was
        /// already used this session, a flag written by ScavengeOrExploreToggled.
        /// </summary>
        private void InitializeToolbarState()
        {
            UIController.EventUiRevealedOnStart -= InitializeToolbarState;

            // Update notification indicator state after loading in save
            // Other view toggle states are initialized with every save node loading, so we do not have to do it here
            ButtonsViewModel.ExplorationScavengeNotificationIndicatorHidden = SaveSlotsManager.GetState().ScavengeUsedThisSession;
        }

        /// <summary>
        /// Passes the tutorial lock straight to the buttons view model.
        /// </summary>
        public void TutorialLockOnNotification(bool state)
        {
            ButtonsViewModel.TutorialLock = state;
        }

        
        /// <summary>
        /// One-shot handler: refreshes the view model, then removes itself from the content lock
        /// event.
        /// </summary>
        private void ForceRefreshButtonsViewModel()
        {
            if (ButtonsViewModel)
            {
                ButtonsViewModel.Refresh();
            }

            UnbindFromContentLockButtons();
        }

        private void UnbindFromContentLockButtons()
        {
            var contentLock = TribeRelationsViewToggle.GetComponent<PCUISelectableContentLock>();

            if (contentLock)
            {
                contentLock.EventSelectableUnlocked -= ForceRefreshButtonsViewModel;
            }
        }

        /// <summary>
        /// Input, view and UI controller subscriptions are always removed. While the game is
        /// reloading or quitting, the method returns early and leaves the toggle and manager
        /// subscriptions in place.
        /// </summary>
        private void OnDestroy()
        {
            if (InputManager != null)
            {
                InputManager.EventToggleLawTreeButtonDown -= OnToggleLawTreeButtonDown;
                InputManager.EventToggleTechTreeButtonDown -= OnToggleTechTreeButtonDown;
                InputManager.EventToggleDistrictsButtonDown -= OnToggleDistrictsButtonDown;
                InputManager.EventToggleClanSummaryButtonDown -= OnToggleClanSummaryButtonDown;
                InputManager.EventToggleClanRelationsButtonDown -= OnToggleClanRelationsButtonDown;
            }

            if (ViewClusters != null && ViewClusters.Value != null)
            {
                ViewClusters.Value.EventHide -= ClusterViewHideWithoutNotify;
                ViewClusters.Value.EventShow -= ClusterViewShowWithoutNotify;
                ViewClusters = null;
            }

            if (ViewFilters != null && ViewFilters.Value != null)
            {
                ViewFilters.Value.EventHide -= ClusterViewHideWithoutNotify;
                ViewFilters.Value.EventShow -= ClusterViewShowWithoutNotify;
                ViewFilters = null;
            }

            if (UIController != null)
            {
                UIController.EventUiRevealedOnStart -= InitializeToolbarState;
                UIController = null;
            }

            if (PCGameController.gameReloadingOrQuitting)
            {
                return;
            }

            DistrictsViewToggle.OnValueChangedAction -= ClusterViewToggled;
            TribeInfoWindowToggle.OnValueChangedAction -= TribeInfoWindowToggled;
            TechTreeViewToggle.OnValueChangedAction -= TechTreeViewToggled;
            TechTreeManager.ToggleView -= TechTreeViewToggleWithoutNotify;
            LawTreeViewToggle.OnValueChangedAction -= LawTreeViewToggled;
            LawTreeManager.ToggleView -= LawTreeViewToggleWithoutNotify;
            TribeRelationsViewToggle.OnValueChangedAction -= TribeRelationsViewToggled;
            ScavengeOrExploreToggle.OnValueChangedAction -= ScavengeOrExploreToggled;
            TribesRelationsView.ToggleView -= TribeRelationsViewToggleWithoutNotify;
            TribesRelationsView.ToggleView -= TribeInfoWindowToggleWithoutNotify;
            ClusterManager.GetState().EventNonSerializedClusterViewShowRequested -= ClusterViewShow;
            TribesRelationsView.EventViewContentChanged -= TribeRelationsViewContentChangedHandler;

            UnbindFromContentLockButtons();

            TechTreeViewToggle.EventActionBlockedByWindowAnimation -= RefreshLastActiveToggle;
            LawTreeViewToggle.EventActionBlockedByWindowAnimation -= RefreshLastActiveToggle;
            DistrictsViewToggle.EventActionBlockedByWindowAnimation -= RefreshLastActiveToggle;
            TribeRelationsViewToggle.EventActionBlockedByWindowAnimation -= RefreshLastActiveToggle;
            TribeInfoWindowToggle.EventActionBlockedByWindowAnimation -= RefreshLastActiveToggle;
            ScavengeOrExploreToggle.EventActionBlockedByWindowAnimation -= RefreshLastActiveToggle;
            RoadBuildingToggle.EventActionBlockedByWindowAnimation -= RefreshLastActiveToggle;
        }

        /// <summary>
        /// Switching the law tree on sets the scavenge toggle's isOn with notification, so
        /// ScavengeOrExploreToggled(false) runs and leaves scavenge mode.
        /// </summary>
        public void LawTreeViewToggled(PCUIBasicToggle a, bool active)
        {
            if (active)
            {
                LawTreeManager.Show();
                ScavengeOrExploreToggle.Toggle.isOn = false;
            }
            else
            {
                LawTreeManager.Hide();
            }
        }

        /// <summary>
        /// Keyboard shortcut, ignored while the law tree lock is active or during a window
        /// animation. Unlike a click, it also hides an open cluster or filter view. The toolbar
        /// toggle is not set here; it changes only if the manager raises ToggleView.
        /// </summary>
        private void OnToggleLawTreeButtonDown()
        {
            if (ContentLockManager.IsLockTypeActive(PCContentLockManagerState.EContentLockType.LawTree))
            {
                return;
            }

            if (PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }

            if (LawTreeManager.IsShown)
            {
                LawTreeManager.Hide();
            }
            else
            {

                LawTreeManager.Show();
                ScavengeOrExploreToggle.Toggle.isOn = false;

                if (ViewClusters.Value.IsActiveView())
                {
                    ViewClusters.Value.Hide();
                }

                if (ViewFilters.Value.IsActiveView())
                {
                    ViewFilters.Value.Hide();
                }
            }
        }

        /// <summary>
        /// Runs when either district view hides. It clears the toggle silently, so
        /// ClusterViewToggled is not re-entered to hide the views again, and stops tracking it as
        /// last active.
        /// </summary>
        private void ClusterViewHideWithoutNotify()
        {
            DistrictsViewToggle.Toggle.SetIsOnWithoutNotify(false);
            ButtonsViewModel.OnClustersViewShown(false);
            LastActiveToggle = null;
        }

        /// <summary>
        /// Silent counterpart for showing; it makes the districts toggle the one restored after a
        /// blocked click.
        /// </summary>
        private void ClusterViewShowWithoutNotify()
        {
            DistrictsViewToggle.Toggle.SetIsOnWithoutNotify(true);
            ButtonsViewModel.OnClustersViewShown(true);
            LastActiveToggle = DistrictsViewToggle;
        }

        /// <summary>
        /// Sets the toggle with notification, so ClusterViewToggled(true) picks the filter or
        /// cluster view and raises SwitchToTribesOnTollbar.
        /// </summary>
        private void ClusterViewShow()
        {
            DistrictsViewToggle.Toggle.isOn = true;
        }


        /// <summary>
        /// Same pattern as the law tree: showing the tech tree also switches scavenge/explore off
        /// through its handler.
        /// </summary>
        private void TechTreeViewToggled(PCUIBasicToggle a, bool active)
        {
            if (active)
            {
                TechTreeManager.Show();
                ScavengeOrExploreToggle.Toggle.isOn = false;
            }
            else
            {
                TechTreeManager.Hide();
            }
        }

        /// <summary>
        /// Keyboard path for the tech tree, with the same lock and animation checks and district
        /// view hiding as the law tree shortcut.
        /// </summary>
        private void OnToggleTechTreeButtonDown()
        {
            if (ContentLockManager.IsLockTypeActive(PCContentLockManagerState.EContentLockType.TechTree))
            {
                return;
            }

            if (PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }

            if (TechTreeManager.IsShown)
            {
                TechTreeManager.Hide();
            }
            else
            {
                TechTreeManager.Show();
                ScavengeOrExploreToggle.Toggle.isOn = false;
                if (ViewClusters.Value.IsActiveView())
                {
                    ViewClusters.Value.Hide();
                }

                if (ViewFilters.Value.IsActiveView())
                {
                    ViewFilters.Value.Hide();
                }
            }
        }


        /// <summary>
        /// Mirrors the tech tree manager's state onto the toggle. Hiding clears LastActiveToggle
        /// even when another toggle was recorded.
        /// </summary>
        private void TechTreeViewToggleWithoutNotify(bool active)
        {
            TechTreeViewToggle.Toggle.SetIsOnWithoutNotify(active);

            if (active)
            {
                LastActiveToggle = TechTreeViewToggle;
            }
            else
            {
                LastActiveToggle = null;
            }
        }

        /// <summary>
        /// Law tree counterpart of TechTreeViewToggleWithoutNotify.
        /// </summary>
        private void LawTreeViewToggleWithoutNotify(bool active)
        {
            LawTreeViewToggle.Toggle.SetIsOnWithoutNotify(active);

            if (active)
            {
                LastActiveToggle = LawTreeViewToggle;
            }
            else
            {
                LastActiveToggle = null;
            }
        }

        /// <summary>
        /// The toggle only raises the open or close event; the window's own ToggleView later
        /// reports back through TribeRelationsViewToggleWithoutNotify.
        /// </summary>
        private void TribeRelationsViewToggled(PCUIBasicToggle a, bool active)
        {
            if (active)
            {
                OpenTribeRelationsViewEvent.Invoke();
            }
            else
            {
                CloseTribeRelationsViewEvent.Invoke();
            }
        }

        /// <summary>
        /// Applies only while the relations window is enabled, or while change-leader is enabled
        /// after relations was active. Example: relations opens, so the flag is set; change-leader
        /// then replaces it and ToggleView(false) still clears this toggle. With neither enabled,
        /// as for tribe info, the flag is cleared and the toggle left alone.
        /// </summary>
        private void TribeRelationsViewToggleWithoutNotify(bool active)
        {
            if (TribesRelationsView.WindowViewModel.TribeRelationsWindowEnabled || (TribesRelationsView.WindowViewModel.ChangeLeaderWindowEnabled && WasTribeRelationsActive))
            {
                TribeRelationsViewToggle.Toggle.SetIsOnWithoutNotify(active);

                if (active)
                {
                    LastActiveToggle = TribeRelationsViewToggle;
                    WasTribeRelationsActive = true;
                }
                else
                {
                    LastActiveToggle = null;
                }
            }
            else
            {
                WasTribeRelationsActive = false;
            }
        }

        /// <summary>
        /// Same rule for the tribe info window, keyed on TribeInfoWindowEnabled and
        /// WasTribeInfoActive.
        /// </summary>
        private void TribeInfoWindowToggleWithoutNotify(bool active)
        {
            if (TribesRelationsView.WindowViewModel.TribeInfoWindowEnabled || (TribesRelationsView.WindowViewModel.ChangeLeaderWindowEnabled && WasTribeInfoActive))
            {
                TribeInfoWindowToggle.Toggle.SetIsOnWithoutNotify(active);

                if (active)
                {
                    LastActiveToggle = TribeInfoWindowToggle;
                    WasTribeInfoActive = true;
                }
                else
                {
                    LastActiveToggle = null;
                }
            }
            else
            {
                WasTribeInfoActive = false;
            }
        }

        /// <summary>
        /// When the shared window switches content, only the toggle of the new content is turned
        /// on, tribe info checked first; the other toggle is not turned off here.
        /// </summary>
        private void TribeRelationsViewContentChangedHandler()
        {
            if (TribesRelationsView.WindowViewModel.TribeInfoWindowEnabled)
            {
                TribeInfoWindowToggleWithoutNotify(true);
            }
            else if (TribesRelationsView.WindowViewModel.TribeRelationsWindowEnabled)
            {
                TribeRelationsViewToggleWithoutNotify(true);
            }
        }

        /// <summary>
        /// Turning it off raises the relations close event, since info and relations are closed
        /// through the same event.
        /// </summary>
        private void TribeInfoWindowToggled(PCUIBasicToggle a, bool active)
        {
            if (active)
            {
                OpenTribeInfoWindow?.Invoke();
                SwitchToTribesOnTollbar.Invoke();
            }
            else
            {
                CloseTribeRelationsViewEvent?.Invoke();
            }
        }

        /// <summary>
        /// Each change, on or off, passes the state to the handler. The first change in a session
        /// also records use in the save slots state and hides the notification indicator.
        /// </summary>
        private void ScavengeOrExploreToggled(PCUIBasicToggle a, bool active)
        {
            ScavengeOrExploreHandler.ScavengeOrExploreSelected(active);

            if (!SaveSlotsManager.GetState().ScavengeUsedThisSession)
            {
                SaveSlotsManager.GetState().ScavengeUsedThisSession = true;
                ButtonsViewModel.ExplorationScavengeNotificationIndicatorHidden = true;
            }

            if (active)
            {
                SwitchToTribesOnTollbar.Invoke();
            }
        }

        /// <summary>
        /// Switching on shows only one view, the filter view when ClusterView.StatusesActive is
        /// true and the cluster view otherwise; switching off hides both. The keyboard path calls
        /// this with a null sender.
        /// </summary>
        private void ClusterViewToggled(PCUIBasicToggle a, bool active)
        {
            if (active)
            {
                if (ClusterView.StatusesActive)
                {
                    ViewFilters.Value.Show();
                }
                else
                {
                    ViewClusters.Value.Show();
                }

                SwitchToTribesOnTollbar.Invoke();
            }
            else
            {
                ViewClusters.Value.Hide();
                ViewFilters.Value.Hide();
            }
        }

        /// <summary>
        /// Fullscreen windows are closed first. Example: with the filter view active,
        /// districtsActive is true, so ClusterViewToggled(null, false) hides both views, and their
        /// EventHide clears the toggle.
        /// </summary>
        private void OnToggleDistrictsButtonDown()
        {
            if (ContentLockManager.IsLockTypeActive(PCContentLockManagerState.EContentLockType.Districts))
            {
                return;
            }

            if (PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }

            if (UIController.AnyFullscreenWindowActive())
            {
                UIController.HideWindows(IUIController.EWindowTypeToNotHide.None);
            }

            bool districtsActive = ViewClusters.Value.IsActiveView() || ViewFilters.Value.IsActiveView();
            ClusterViewToggled(null, !districtsActive);
        }

        /// <summary>
        /// Uses activeInHierarchy, so when a parent object is inactive this always calls
        /// SetActive(true).
        /// </summary>
        public void ToggleToolbarVisibility()
        {
            this.gameObject.SetActive(!this.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Counts only the four window toggles; districts, scavenge/explore and road building are
        /// not included.
        /// </summary>
        public bool AnyTransitionWindowToggleActive => TribeInfoWindowToggle.IsSelected() ||
                                                       TribeRelationsViewToggle.IsSelected() ||
                                                       LawTreeViewToggle.IsSelected() ||
                                                       TechTreeViewToggle.IsSelected();

        /// <summary>
        /// No content lock check on this path; it invokes the event with a null tribe and then
        /// hides any district view.
        /// </summary>
        private void OnToggleClanSummaryButtonDown()
        {
            if (PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }
            OpenTribeInfoWindowWithDefaultTribe?.Invoke(null);

            if (ViewClusters.Value.IsActiveView())
            {
                ViewClusters.Value.Hide();
            }

            if (ViewFilters.Value.IsActiveView())
            {
                ViewFilters.Value.Hide();
            }
        }

        /// <summary>
        /// Needs at least two active tribes. Example: three tribes with one inactive gives a count
        /// of 2, so the relations window opens.
        /// </summary>
        private void OnToggleClanRelationsButtonDown()
        {
            if (PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }

            if (CitizenManager.GetTribes().Count(t => t.IsActive()) < 2)
            {
                return;
            }
            OpenTribeRelationsViewEvent?.Invoke();

            if (ViewClusters.Value.IsActiveView())
            {
                ViewClusters.Value.Hide();
            }

            if (ViewFilters.Value.IsActiveView())
            {
                ViewFilters.Value.Hide();
            }
        }
    }
}
