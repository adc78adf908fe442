/*
 * Creates one billboard per district and a preview billboard while construction mode is on, all
 * parented under ViewsRoot. Initialize builds billboards for existing districts, subscribes to
 * cluster creation and removal, range activation and deactivation, and construction mode changes,
 * then starts hidden. Range events show or hide the whole root at once; construction mode on
 * spawns a preview and off destroys it. OnDestroy drops the subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUIClusterInfoBillboardsManager : MonoBehaviour
    {
        [SerializeField]
        private PCUIClusterInfoBillboard InfoView;

        [SerializeField]
        private Transform ViewsRoot;

        [SerializeField]
        private CanvasGroup CanvasGroup;

        [Inject]
        [SerializeField]
        private PCClusterManager ClusterManager;

        [Inject]
        [SerializeField]
        private PCClusterController ClusterController;

        [Inject]
        [SerializeField]
        private PCBuildingManager BuildingManager;

        [Inject]
        [SerializeField]
        private GenericMonoFactory GenericFactory;

        /// <summary>
        /// Kept so RemoveInfo can find and destroy the billboards that belong to a removed cluster.
        /// </summary>
        private List<PCUIClusterInfoBillboard> ClusterInfoViews = new List<PCUIClusterInfoBillboard>();

        /// <summary>
        /// Null outside construction mode; cleared again when construction mode ends.
        /// </summary>
        private PCUIClusterInfoBillboard BuildingToConstructInfoView;

        /// <summary>
        /// Billboards for existing clusters are built before the creation event is subscribed, so
        /// each cluster present now gets one from this loop. The root starts hidden until cluster
        /// ranges are activated, and the whole manager is turned off when a PCArchTestController
        /// instance exists.
        /// </summary>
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

            HideInfos();

            if (PCArchTestController.Instance)
            {
                gameObject.TrySetActive(false);
            }
        }

        /// <summary>
        /// Deactivating first hides the preview at once, since Destroy takes effect only at the end
        /// of the frame.
        /// </summary>
        private void OnConstructionModeOff()
        {
            if (BuildingToConstructInfoView != null)
            {
                var gameObject = BuildingToConstructInfoView.gameObject;

                gameObject.SetActive(false);
                Destroy(gameObject);
                BuildingToConstructInfoView = null;
            }
        }

        private void OnConstructionModeOn(PCBuilding building, PCBuildingInstance buildingInstance)
        {
            BuildingToConstructInfoView =
                GenericFactory.Create(InfoView, ViewsRoot);
            BuildingToConstructInfoView.Initialize(building);
        }

        /// <summary>
        /// Billboards stay visible but take no input while construction mode is on.
        /// </summary>
        private void ShowInfos()
        {
            ViewsRoot.gameObject.SetActive(true);
            CanvasGroup.interactable = !ClusterController.ConstructionModeOn;
        }

        private void HideInfos()
        {
            ViewsRoot.gameObject.SetActive(false);
        }

        public void CreateInfoView(PCCluster cluster)
        {
            PCUIClusterInfoBillboard billboard = GenericFactory.Create(InfoView, ViewsRoot);
            billboard.Initialize(cluster);
            this.ClusterInfoViews.Add(billboard);
        }

        /// <summary>
        /// Walking backwards keeps RemoveAt from shifting entries not yet visited, so every
        /// billboard for the cluster is removed, duplicates included.
        /// </summary>
        private void RemoveInfo(PCCluster cluster)
        {
            for (int i = this.ClusterInfoViews.Count - 1; i >= 0; i--)
            {
                if (this.ClusterInfoViews[i].Cluster == cluster)
                {
                    Destroy(this.ClusterInfoViews[i].gameObject);
                    this.ClusterInfoViews.RemoveAt(i);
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
