/*
 * Owns the district labels: one per existing cluster, plus a label for a building being placed.
 * Initialize creates labels for the clusters already present, then follows cluster creation and
 * removal, cluster-range activation and deactivation, and construction mode on and off. All labels
 * live under ViewsRoot, which is shown or hidden as a whole. OnDestroy drops each subscription,
 * checking first that the managers and their states still exist.
 */
using System.Collections.Generic;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUIClusterInfoViewManager : MonoBehaviour
    {
        [SerializeField] private PCUIClusterInfoTooltipView InfoView;
        [SerializeField] private Transform ViewsRoot;
        [SerializeField] private CanvasGroup CanvasGroup;
        [SerializeField] [Inject] private PCClusterManager ClusterManager;
        [SerializeField] [Inject] private PCClusterController ClusterController;
        [SerializeField] [Inject] private PCBuildingManager BuildingManager;
        [SerializeField] [Inject] private GenericMonoFactory GenericFactory;

        /// <summary>
        /// Labels for existing clusters only. The construction label is held separately in
        /// BuildingToConstructInfoView.
        /// </summary>
        private readonly List<PCUIClusterInfoTooltipView> ClusterInfoViews = new List<PCUIClusterInfoTooltipView>();
        private PCUIClusterInfoTooltipView BuildingToConstructInfoView;

        public void Initialize()
        {
            foreach (var cluster in ClusterManager.GetState().Clusters)
            {
                CreateInfoView(cluster);
            }

            ClusterManager.GetState().EventClusterCreated += CreateInfoView;
            ClusterManager.GetState().EventClusterRemoved += RemoveInfo;

            ClusterController.EventClusterRangesActivated += ShowInfos;
            ClusterController.EventClusterRangesDeactivated += HideInfos;
            
            BuildingManager.GetState().EventNonSerializedConstructionModeOn += OnConstructionModeOn;
            BuildingManager.GetState().EventNonSerializedConstructionModeOff += OnConstructionModeOff;

            // Labels start hidden until cluster ranges are activated.
            HideInfos();

            // When the arch test controller is present, the whole manager is deactivated after its
            // subscriptions are made.
            if (PCArchTestController.Instance)
                gameObject.TrySetActive(false);
        }

        private void OnConstructionModeOff()
        {
            if (BuildingToConstructInfoView != null)
            {
                // The object is deactivated before Destroy because Unity destroys objects only at
                // the end of the frame, so the label stops drawing at once.
                BuildingToConstructInfoView.gameObject.SetActive(false);
                Destroy(BuildingToConstructInfoView.gameObject);
                BuildingToConstructInfoView = null;
            }
        }

        private void OnConstructionModeOn(PCBuilding building, PCBuildingInstance buildingInstance)
        {
            // The label is created under ViewsRoot, so it is visible only while cluster ranges are
            // active.
            BuildingToConstructInfoView = GenericFactory.Create<PCUIClusterInfoTooltipView>(InfoView, ViewsRoot);
            BuildingToConstructInfoView.Initialize(building);
        }

        private void ShowInfos()
        {
            ViewsRoot.gameObject.SetActive(true);
            // Labels accept clicks only outside construction mode.
            CanvasGroup.interactable = !ClusterController.ConstructionModeOn;
        }

        private void HideInfos()
        {
            ViewsRoot.gameObject.SetActive(false);
        }

        public void CreateInfoView(PCCluster cluster)
        {
            var view = GenericFactory.Create<PCUIClusterInfoTooltipView>(InfoView, ViewsRoot);
            view.Initialize(cluster);
            ClusterInfoViews.Add(view);
        }

        private void RemoveInfo(PCCluster cluster)
        {
            // Iterates backwards so RemoveAt does not shift entries not yet visited. Every label
            // bound to the removed cluster is destroyed, including duplicates.
            for (int i = ClusterInfoViews.Count - 1; i >= 0; i--)
            {
                if (ClusterInfoViews[i].Cluster == cluster)
                {
                    Destroy(ClusterInfoViews[i].gameObject);
                    ClusterInfoViews.RemoveAt(i);
                }
            }
        }

        private void OnDestroy()
        {
            if (ClusterManager && ClusterManager.GetState())
            {
                ClusterManager.GetState().EventClusterCreated -= CreateInfoView;
                ClusterManager.GetState().EventClusterRemoved -= RemoveInfo;
            }

            if (ClusterController)
            {
                ClusterController.EventClusterRangesActivated -= ShowInfos;
                ClusterController.EventClusterRangesDeactivated -= HideInfos;
            }

            if (BuildingManager && BuildingManager.GetState())
            {
                BuildingManager.GetState().EventNonSerializedConstructionModeOn -= OnConstructionModeOn;
                BuildingManager.GetState().EventNonSerializedConstructionModeOff -= OnConstructionModeOff;
            }
        }
    }
}
