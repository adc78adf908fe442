/*
 * Side panel that shows one district at a time, with previous and next buttons cycling through a
 * snapshot of the cluster list. Show hides other info panels, raises ToggleView(true), rebuilds
 * the snapshot and button state, selects the cluster whose range holds the camera target tile, and
 * listens for clusters being created or removed. Hide and HideContent share one reset path that
 * raises ToggleView(false), clears the selection and the building toggles, and stops listening.
 * While enabled, the panel locks the right-edge camera move; Uninstall drops its references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VM.UI;
using UnityEngine;
using PC.TerrainGrid;
using Zenject;
using PC.ViewModels;
using PC.WorldView;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIClusterInfoSidePanelView : PCUIAnimatedPanelView
    {
        [Inject]
        private PCClusterManager ClusterManager;

        [Inject]
        private PCTerrainGridSelectionController GridSelectionController;

        [Inject]
        public IUIController UIController;

        [SerializeField]
        private PCDistrictViewModel ClusterViewModel;

        [SerializeField]
        private List<Selectable> ClusterNavigationButtons;

        [SerializeField]
        private VMToggleGroup BuildingsToggleGroup;

        [SerializeField]
        private VMMultiGraphicToggle DistrictAutomationToggle;

        /// <summary>
        /// Raised with true on Show and with false on both hide paths.
        /// </summary>
        public event Action<bool> ToggleView;

        /// <summary>
        /// Events are unsubscribed before ClusterManager is nulled, because
        /// UnsubscribeClusterEvents reads it.
        /// </summary>
        public override void Uninstall()
        {
            ToggleView = null;
            UIController = null;

            CurrentlySelectedCluster = null;
            ActiveClusters = null;

            if (ClusterManager != null)
            {
                UnsubscribeClusterEvents();
            }

            GridSelectionController = null;
            ClusterManager = null;

            ClusterViewModel = null;
            ClusterNavigationButtons = null;
            BuildingsToggleGroup = null;
            DistrictAutomationToggle = null;

            base.Uninstall();
        }

        private PCCluster CurrentlySelectedCluster;

        /// <summary>
        /// Snapshot rebuilt on Show and on cluster creation or removal while shown; next and
        /// previous navigation work only on this list.
        /// </summary>
        private List<PCCluster> ActiveClusters;

        /// <summary>
        /// Falls back to the first cluster when the camera has no target tile or no cluster range
        /// holds it; returns null when there are no clusters.
        /// </summary>
        private PCCluster GetClosestCluster()
        {
            if (GridSelectionController.GetCameraTargetTile() == null)
            {
                return ClusterManager.GetClusters().FirstOrDefault();
            }

            var closestCluster = ClusterManager.GetClusterWithTileInRange(GridSelectionController.GetCameraTargetTile());

            if (!closestCluster)
            {
                closestCluster = ClusterManager.GetClusters().FirstOrDefault();
            }

            return closestCluster;
        }

        /// <summary>
        /// Every new selection also turns all building toggles off so no building panel from the
        /// previous district stays open.
        /// </summary>
        private void SetCluster(PCCluster cluster)
        {
            CurrentlySelectedCluster = cluster;

            ClusterViewModel.Set(CurrentlySelectedCluster);
            BuildingsToggleGroup.SetAllTogglesOff(true);
        }

        /// <summary>
        /// Show runs first so the snapshot exists; Show picks the closest cluster, and a matching
        /// name then overrides it. An unknown name leaves the closest cluster selected.
        /// </summary>
        public void ShowClusterByName(string clusterName)
        {
            if (!IsShown)
            {
                Show();
            }

            var cluster = ActiveClusters.FirstOrDefault(c => c.GetClusterName() == clusterName);

            if (cluster)
            {
                SetCluster(cluster);
            }
        }

        public override void Show()
        {
            UIController.HideInfoPanels(gameObject, true);

            ToggleView?.Invoke(true);

            base.Show();

            RefreshActiveClustersAndClusterButtonsState();

            SetCluster(GetClosestCluster());

            // These are removed before being added, and again on hide, so repeated Show calls do
            // not stack handlers.
            UnsubscribeClusterEvents();
            ClusterManager.GetState().EventClusterCreated += RefreshActiveClustersAndClusterButtonsState;
            ClusterManager.GetState().EventClusterRemoved += RefreshActiveClustersAndClusterButtonsState;
        }

        /// <summary>
        /// The IsShown guard keeps a second Hide from raising ToggleView(false) again.
        /// </summary>
        public override void Hide()
        {
            if (!IsShown)
            {
                return;
            }

            ResetContentAndCallHideEvents();
            base.Hide();
        }

        public override void HideContent(bool instant = false)
        {
            if (!IsShown)
            {
                return;
            }

            ResetContentAndCallHideEvents();
            base.HideContent(instant);
        }

        private void ResetContentAndCallHideEvents()
        {
            ToggleView?.Invoke(false);
            CurrentlySelectedCluster = null;
            BuildingsToggleGroup.SetAllTogglesOff(true);
            UnsubscribeClusterEvents();
        }

        private void UnsubscribeClusterEvents()
        {
            ClusterManager.GetState().EventClusterCreated -= RefreshActiveClustersAndClusterButtonsState;
            ClusterManager.GetState().EventClusterRemoved -= RefreshActiveClustersAndClusterButtonsState;
        }

        /// <summary>
        /// The cluster argument is ignored; it lets the method serve as the creation and removal
        /// handler as well as a plain call. With 0 or 1 clusters the navigation buttons are
        /// disabled.
        /// </summary>
        private void RefreshActiveClustersAndClusterButtonsState(PCCluster a = null)
        {
            ActiveClusters = ClusterManager.GetClusters().ToList();
            foreach (var button in ClusterNavigationButtons)
            {
                button.interactable = ActiveClusters.Count() <= 1 ? false : true;
            }
        }

        /// <summary>
        /// Wraps past the end: with 3 clusters and index 2, 3 &gt; 3 fails and the first cluster is
        /// chosen. Nothing happens when the selection is not in the snapshot, as after a hide.
        /// </summary>
        public void SetNextCluster()
        {
            var index = ActiveClusters.FindIndex(b => b == CurrentlySelectedCluster);
            if (index < 0)
            {
                return;
            }
            if (ActiveClusters.Count > index + 1)
            {
                SetCluster(ActiveClusters[index + 1]);
            }
            else
            {
                SetCluster(ActiveClusters.First());
            }
        }

        /// <summary>
        /// Wraps before the start: index 0 selects the last cluster.
        /// </summary>
        public void SetPreviousCluster()
        {
            var index = ActiveClusters.FindIndex(b => b == CurrentlySelectedCluster);

            if (index < 0)
            {
                return;
            }
            if (index - 1 >= 0)
            {
                SetCluster(ActiveClusters[index - 1]);
            }
            else
            {
                SetCluster(ActiveClusters.Last());
            }
        }

        /// <summary>
        /// Child toggles without a group join BuildingsToggleGroup, except the automation toggle;
        /// every toggle, that one included, is unregistered before registering so repeated calls do
        /// not register it twice.
        /// </summary>
        public void SetToggleGroup()
        {
            var buildingToggles = this.GetComponentsInChildren<VMMultiGraphicToggle>();

            foreach (var toggle in buildingToggles)
            {
                if (toggle != DistrictAutomationToggle && toggle.group == null)
                {
                    toggle.group = BuildingsToggleGroup;
                }

                this.BuildingsToggleGroup.UnregisterToggleFromCustomEvents(toggle);

                this.BuildingsToggleGroup.RegisterToggleForCustomEvents(toggle);
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();

            GridSelectionController.Get_Main_RTS_Camera.LockMouseRightEdgeCameraMove = true;
        }

        /// <summary>
        /// The camera lock is released only when the game is not reloading or quitting.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            if (PCGameController.gameReloadingOrQuitting)
            {
                return;
            }

            GridSelectionController.Get_Main_RTS_Camera.LockMouseRightEdgeCameraMove = false;
        }
    }
}
