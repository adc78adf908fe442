/*
 * Keeps each toolbar toggle in step with the view it opens, in both directions. A user click
 * reaches a ...Toggled handler through the toggle's OnValueChangedAction, which shows or hides the
 * matching view or manager. When a view is shown or hidden by other code, its EventShow, EventHide
 * or ToggleView reaches a ...WithoutNotify handler, which only moves the toggle with
 * SetIsOnWithoutNotify, so the toggle handler does not run again and the two sides do not bounce
 * off each other. Initialize must run before any toggle is used, and OnDestroy detaches what it
 * wired.
 */
using PC.Citizens;
using PC.Citizens.Needs;
using PC.TerrainGrid;

using UnityEngine;


using VM;

using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Class to toggle views such as the tribe relations view. <br/>
    /// The class keeps the toolbar toggles in sync with the views they open.
    /// </summary>
    public class PCUIViewsView : MonoBehaviour
    {
        #region components

        [SerializeField] private PCUIBasicToggle DepositViewToggle;
        [SerializeField] private PCUIBasicToggle PriorityViewToggle;
        [SerializeField] private PCUIBasicToggle TribesRealtionsViewToggle;
        [SerializeField] private PCUIBasicToggle LawTreeViewToggle;
        [SerializeField] private PCUIBasicToggle TechTreeViewToggle;
        [SerializeField] private PCUIBasicToggle ScavengeOrExploreToggle;
        [SerializeField] private PCUIScavengeOrExploreHandler ScavengeOrExploreHandler;
        [SerializeField] private PCUIBasicToggle ClustersViewToggle;
        [SerializeField] private PCUIBasicToggle NewTribeRelationsViewToggle;
        /// <summary>
        /// These are raised instead of calling a view directly when the new tribe relations toggle
        /// changes: the first on activation, the second on deactivation.
        /// </summary>
        [SerializeField] private VMEventVoid OpenTribeRelationsViewEvent;
        [SerializeField] private VMEventVoid CloseTribeRelationsViewEvent;
        /// <summary>
        /// Raised when the deposit, needs filter, cluster or scavenge/explore toggle is switched
        /// on, and when the deposit group or needs filter view reports being shown. The building
        /// priority, tech tree, law tree and tribe relations handlers never raise it.
        /// </summary>
        [SerializeField] private VMEventVoid SwitchToTribesOnTollbar;
        [Inject][SerializeField] private PCUITribesRelationsView TribesRelationsView;
        [Inject] private PCUILawTreeManager LawTreeManager;
        [Inject] private PCUITechTreeManager TechTreeManager;
        [Inject] private PCUITribesInfoAndRelationsView NewTribesRelationsView;

        [SerializeField] private PCUIBasicToggle NeedsFilterViewToggle;

        /// <summary>
        /// Views bound under an EViewType id and resolved lazily. Initialize reads Value on each of
        /// them, so they are resolved there at the latest, and OnDestroy reads Value again to
        /// detach.
        /// </summary>
        [Inject(Id = EViewType.DepositGroup)] private LazyInject<IView> ViewDepositGroup;
        [Inject(Id = EViewType.BuildingPriority)] private LazyInject<IView> ViewBuildingPriority;
        [Inject(Id = EViewType.NeedsFilter)] private LazyInject<IView> ViewNeedsFilter;
        [Inject(Id = EViewType.Clusters)] private LazyInject<IView> ViewClusters;

        /// <summary>
        /// This is not assigned in the Inspector but by Initialize. Until then it is null, so
        /// Initialize has to run before any needs filter handler uses it.
        /// </summary>
        [SerializeField, HideInInspector] private PCUINeedFilterView NeedsFilterViewPanel;

        #endregion

        [Inject] private PCDepositGroupSelectionController DepositGroupSelectionController;

        #region initialization

        /// <summary>
        /// Initializes all the toggles of the views of Tribes and registers callbacks
        /// for toggling each view.
        /// </summary>
        public void Initialize(PCUINeedFilterView needsFilterViewPanel)
        {
            NeedsFilterViewPanel = needsFilterViewPanel;
            
            DepositViewToggle.Initialize();
            PriorityViewToggle.Initialize();
            TribesRealtionsViewToggle.Initialize();
            NeedsFilterViewToggle.Initialize();
            ClustersViewToggle.Initialize();
            TechTreeViewToggle.Initialize();
            LawTreeViewToggle.Initialize();
            NewTribeRelationsViewToggle.Initialize();
            ScavengeOrExploreToggle.Initialize();

            // Removing before adding keeps these toggle subscriptions single if Initialize runs
            // again; a duplicate would run the handler twice per change.
            DepositViewToggle.OnValueChangedAction -= DepositGroupViewToggled;
            DepositViewToggle.OnValueChangedAction += DepositGroupViewToggled;

            PriorityViewToggle.OnValueChangedAction -= PriorityViewToggled;
            PriorityViewToggle.OnValueChangedAction += PriorityViewToggled;

            NeedsFilterViewToggle.OnValueChangedAction -= NeedsFilterViewToggled;
            NeedsFilterViewToggle.OnValueChangedAction += NeedsFilterViewToggled;

            ClustersViewToggle.OnValueChangedAction -= ClusterViewToggled;
            ClustersViewToggle.OnValueChangedAction += ClusterViewToggled;

            NewTribeRelationsViewToggle.OnValueChangedAction -= NewTribeRelationsViewToggled;
            NewTribeRelationsViewToggle.OnValueChangedAction += NewTribeRelationsViewToggled;

            ScavengeOrExploreToggle.OnValueChangedAction -= ScavengeOrExploreToggled;
            ScavengeOrExploreToggle.OnValueChangedAction += ScavengeOrExploreToggled;

            NeedsFilterViewPanel.OnTogglesValueChangedAction -= NeedsFilterViewToggleValueChanged;
            NeedsFilterViewPanel.OnTogglesValueChangedAction += NeedsFilterViewToggleValueChanged;

            // View-to-toggle direction: when one of the lazily resolved views is hidden or shown,
            // the matching toggle is moved without notification.
            ViewDepositGroup.Value.EventHide -= DepositGroupViewHideWithoutNotify;
            ViewDepositGroup.Value.EventHide += DepositGroupViewHideWithoutNotify;
            ViewDepositGroup.Value.EventShow -= DepositGroupViewShowWithoutNotify;
            ViewDepositGroup.Value.EventShow += DepositGroupViewShowWithoutNotify;
            
            ViewBuildingPriority.Value.EventHide -= BuildingPriorityViewHideWithoutNotify;
            ViewBuildingPriority.Value.EventHide += BuildingPriorityViewHideWithoutNotify;
            ViewBuildingPriority.Value.EventShow -= BuildingPriorityViewShowWithoutNotify;
            ViewBuildingPriority.Value.EventShow += BuildingPriorityViewShowWithoutNotify;
            
            ViewNeedsFilter.Value.EventHide -= NeedsFilterViewHideWithoutNotify;
            ViewNeedsFilter.Value.EventHide += NeedsFilterViewHideWithoutNotify;
            ViewNeedsFilter.Value.EventShow -= NeedsFilterViewShowWithoutNotify;
            ViewNeedsFilter.Value.EventShow += NeedsFilterViewShowWithoutNotify;
            
            ViewClusters.Value.EventHide -= ClusterViewHideWithoutNotify;
            ViewClusters.Value.EventHide += ClusterViewHideWithoutNotify;
            ViewClusters.Value.EventShow -= ClusterViewShowWithoutNotify;
            ViewClusters.Value.EventShow += ClusterViewShowWithoutNotify;

            TechTreeViewToggle.OnValueChangedAction -= TechTreeViewToggled;
            TechTreeViewToggle.OnValueChangedAction += TechTreeViewToggled;

            // The tree managers and the tribe views report their open state through ToggleView,
            // which is mirrored onto the toolbar toggle without notification.
            TechTreeManager.ToggleView += TechTreeViewToggleWithoutNotify;

            LawTreeViewToggle.OnValueChangedAction -= LawTreeViewToggled;
            LawTreeViewToggle.OnValueChangedAction += LawTreeViewToggled;

            LawTreeManager.ToggleView += LawTreeViewToggleWithoutNotify;

            TribesRealtionsViewToggle.OnValueChangedAction -= TribesRelationsViewToggled;
            TribesRealtionsViewToggle.OnValueChangedAction += TribesRelationsViewToggled;

            TribesRelationsView.ToggleView += TribeRelationsViewToggleWithoutNotify;
            
            NewTribesRelationsView.ToggleView += NewTribeRelationsViewToggleWithoutNotify;

            ScavengeOrExploreHandler.Initialize();
        }

        private void OnDestroy()
        {
            // While the game is reloading or quitting, the method returns at once and no handler
            // is detached.
            if (PCGameController.gameReloadingOrQuitting)
                return;

            // Detaches the handlers attached in Initialize, so events raised after this object is
            // destroyed no longer call into it.
            DepositViewToggle.OnValueChangedAction -= DepositGroupViewToggled;
            PriorityViewToggle.OnValueChangedAction -= PriorityViewToggled;
            NeedsFilterViewToggle.OnValueChangedAction -= NeedsFilterViewToggled;
            ClustersViewToggle.OnValueChangedAction -= ClusterViewToggled;
            NeedsFilterViewPanel.OnTogglesValueChangedAction -= NeedsFilterViewToggleValueChanged;

            ViewDepositGroup.Value.EventHide -= DepositGroupViewHideWithoutNotify;
            ViewDepositGroup.Value.EventShow -= DepositGroupViewShowWithoutNotify;
            ViewBuildingPriority.Value.EventHide -= BuildingPriorityViewHideWithoutNotify;
            ViewBuildingPriority.Value.EventShow -= BuildingPriorityViewShowWithoutNotify;
            ViewNeedsFilter.Value.EventHide -= NeedsFilterViewHideWithoutNotify;
            ViewNeedsFilter.Value.EventShow -= NeedsFilterViewShowWithoutNotify;
            ViewClusters.Value.EventHide -= ClusterViewHideWithoutNotify;
            ViewClusters.Value.EventShow -= ClusterViewShowWithoutNotify;

            TechTreeViewToggle.OnValueChangedAction -= TechTreeViewToggled;
            TechTreeManager.ToggleView -= TechTreeViewToggleWithoutNotify;

            LawTreeViewToggle.OnValueChangedAction -= LawTreeViewToggled;
            LawTreeManager.ToggleView -= LawTreeViewToggleWithoutNotify;

            TribesRealtionsViewToggle.OnValueChangedAction -= TribesRelationsViewToggled;
            NewTribeRelationsViewToggle.OnValueChangedAction -= NewTribeRelationsViewToggled;
            ScavengeOrExploreToggle.OnValueChangedAction -= ScavengeOrExploreToggled;

            TribesRelationsView.ToggleView -= TribeRelationsViewToggleWithoutNotify;

            NewTribesRelationsView.ToggleView -= NewTribeRelationsViewToggleWithoutNotify;
        }

        #endregion

        /// <summary>
        /// Opening the law tree switches the scavenge/explore toggle off through isOn rather than
        /// SetIsOnWithoutNotify. Unity therefore raises that toggle's value-changed notification
        /// when it was on.
        /// </summary>
        public void LawTreeViewToggled(PCUIBasicToggle toggle, bool active)
        {
            if (active)
            {
                LawTreeManager.Show();
                ScavengeOrExploreToggle.Toggle.isOn = false;
            }
            else LawTreeManager.Hide();
        }

        /// <summary>
        /// Deactivates the deposit view by unchecking its toggle.
        /// </summary>
        public void DisableDepositView()
        {
            // Acts only when the toggle is on. Assigning isOn goes through the toggle's normal
            // notification, unlike the WithoutNotify methods below.
            if (DepositViewToggle.Toggle.isOn)
                DepositViewToggle.Toggle.isOn = false;
        }

        /// <summary>
        /// Callback for activation of the deposit group view. <br/>
        /// This is hooked up to the deposit view toggle.
        /// </summary>
        /// <param name="toggle"></param>
        /// <param name="active"></param>
        private void DepositGroupViewToggled(PCUIBasicToggle toggle, bool active)
        {
            if (active)
            {
                // The show and the toolbar switch are skipped when the view is already active, so
                // switching the toggle on again does not show the view twice. DisableEditing below
                // still runs on every activation.
                if (!ViewDepositGroup.Value.IsActiveView())
                {
                    ViewDepositGroup.Value.Show();
                    SwitchToTribesOnTollbar.Invoke();

                }

                DepositGroupSelectionController.DisableEditing();
            }
            else ViewDepositGroup.Value.Hide();
        }

        /// <summary>
        /// This unchecks the deposit group toggle without invoking its event
        /// callbacks, following the view being hidden.
        /// </summary>
        private void DepositGroupViewHideWithoutNotify()
        {
            DepositViewToggle.Toggle.SetIsOnWithoutNotify(false);
        }

        /// <inheritdoc cref="DepositGroupViewHideWithoutNotify"/>
        private void DepositGroupViewShowWithoutNotify()
        {
            // Showing the deposit group view from elsewhere both checks the toggle and raises the
            // toolbar switch, as the needs filter show handler does. The building priority and
            // cluster show handlers only check their toggles.
            DepositViewToggle.Toggle.SetIsOnWithoutNotify(true);
            SwitchToTribesOnTollbar.Invoke();
        }

        /// <inheritdoc cref="DepositGroupViewHideWithoutNotify"/>
        private void BuildingPriorityViewHideWithoutNotify()
        {
            PriorityViewToggle.Toggle.SetIsOnWithoutNotify(false);
        }

        /// <inheritdoc cref="DepositGroupViewShowWithoutNotify"/>
        private void BuildingPriorityViewShowWithoutNotify()
        {
            PriorityViewToggle.Toggle.SetIsOnWithoutNotify(true);
        }

        /// <inheritdoc cref="DepositGroupViewHideWithoutNotify"/>
        private void NeedsFilterViewHideWithoutNotify()
        {
            NeedsFilterViewToggle.Toggle.SetIsOnWithoutNotify(false);
        }

        /// <inheritdoc cref="DepositGroupViewShowWithoutNotify"/>
        private void NeedsFilterViewShowWithoutNotify()
        {
            NeedsFilterViewToggle.Toggle.SetIsOnWithoutNotify(true);
            SwitchToTribesOnTollbar.Invoke();
        }

        /// <inheritdoc cref="DepositGroupViewHideWithoutNotify"/>
        private void ClusterViewHideWithoutNotify()
        {
            ClustersViewToggle.Toggle.SetIsOnWithoutNotify(false);
        }

        /// <inheritdoc cref="DepositGroupViewShowWithoutNotify"/>
        private void ClusterViewShowWithoutNotify()
        {
            ClustersViewToggle.Toggle.SetIsOnWithoutNotify(true);
        }

        #region private methods

        //Toggles the building priority view
        private void PriorityViewToggled(PCUIBasicToggle toggle, bool active)
        {
            if (active) ViewBuildingPriority.Value.Show();
            else ViewBuildingPriority.Value.Hide();
        }

        private void TechTreeViewToggled(PCUIBasicToggle toggle, bool active)
        {
            if (active)
            {
                TechTreeManager.Show();
                // Same pattern as the law tree: opening the tech tree switches the
                // scavenge/explore toggle off with notification.
                ScavengeOrExploreToggle.Toggle.isOn = false;
            }
            else TechTreeManager.Hide();
        }

        //Toggles the techtree view without invoking callbacks
        private void TechTreeViewToggleWithoutNotify(bool active)
        {
            TechTreeViewToggle.Toggle.SetIsOnWithoutNotify(active);
        }

        private void LawTreeViewToggleWithoutNotify(bool active)
        {
            LawTreeViewToggle.Toggle.SetIsOnWithoutNotify(active);
        }

        private void TribesRelationsViewToggled(PCUIBasicToggle toggle, bool active)
        {
            if (active) TribesRelationsView.Show();
            else TribesRelationsView.Hide();
        }

        private void NewTribeRelationsViewToggled(PCUIBasicToggle toggle, bool active)
        {
            if (active) OpenTribeRelationsViewEvent.Invoke();
            else CloseTribeRelationsViewEvent.Invoke();
        }

        private void ScavengeOrExploreToggled(PCUIBasicToggle toggle, bool active)
        {
            // The handler receives the new state in both directions; the toolbar switch is raised
            // only on activation.
            ScavengeOrExploreHandler.ScavengeOrExploreSelected(active);

            if (active)
            {
                SwitchToTribesOnTollbar.Invoke();
            }
        }

        /// <summary>
        /// Used by <see cref="NewTribesRelationsView"/> to set the toggle without
        /// notifying other listeners.
        /// </summary>
        private void NewTribeRelationsViewToggleWithoutNotify(bool active)
        {
            NewTribeRelationsViewToggle.Toggle.SetIsOnWithoutNotify(active);
        }

        /// <summary>
        /// Toggles the tribe relations view without invoking callbacks
        /// </summary>
        private void TribeRelationsViewToggleWithoutNotify(bool active)
        {
            TribesRealtionsViewToggle.Toggle.SetIsOnWithoutNotify(active);
        }

        public void SetAndShowNeedsFilterView(PCCitizenStatusCategoryAsset category, PCCitizenTribe tribe)
        {
            // Requesting the same category while the filter view is open closes it, and another
            // category refilters the open view. Example: a call with category A opens A; a second
            // call with A unchecks the toggle; a call with B while A is shown switches the filters
            // to B without closing.
            if (ViewNeedsFilter.Value.IsActiveView( ))
            {
                if (NeedsFilterViewPanel.ActiveCategory == category)
                {
                    // Assigning isOn, not the WithoutNotify form, makes Unity raise the toggle's
                    // value-changed notification, unlike the branch below.
                    NeedsFilterViewToggle.Toggle.isOn = false;
                    return;
                }

                NeedsFilterViewPanel.SetFiltersAndShow(category, tribe);
            }
            else
            {
                // The toggle is checked without notification here, so NeedsFilterViewToggled does
                // not run. The view is shown and the filters are set directly below instead of
                // through that handler.
                NeedsFilterViewToggle.Toggle.SetIsOnWithoutNotify(true);

                // This reads back the state just set; the view is shown only if the toggle
                // actually ended up on.
                if (NeedsFilterViewToggle.Toggle.isOn)
                {
                    ViewNeedsFilter.Value.Show( );
                    NeedsFilterViewPanel.SetFiltersAndShow(category, tribe);
                }

            }
        }

        private void NeedsFilterViewToggled(PCUIBasicToggle toggle, bool active)
        {
            // Activation shows both the injected view and the panel passed to Initialize, then
            // raises the toolbar switch. Deactivation hides them.
            if (active)
            {
                ViewNeedsFilter.Value.Show();
                NeedsFilterViewPanel.Show();
                SwitchToTribesOnTollbar.Invoke();
            }
            else
            {
                ViewNeedsFilter.Value.Hide();
                NeedsFilterViewPanel.Hide();
                ViewNeedsFilter.Value.Hide();
            }
        }

        private void NeedsFilterViewToggleValueChanged()
        {            
            // Any change of a toggle inside the needs filter panel calls Show on the filter view,
            // whatever its current state.
            ViewNeedsFilter.Value.Show();
        }

        private void ClusterViewToggled(PCUIBasicToggle toggle, bool active)
        {
            if (active)
            {
                ViewClusters.Value.Show();
                SwitchToTribesOnTollbar.Invoke();
            }
            else ViewClusters.Value.Hide();
        }

        #endregion
    }
}
