/*
 * Shows a detail panel for one cluster, toggled by an event from the cluster controller. Toggling
 * the cluster already shown rolls the panel out and forgets that cluster. Any other cluster fills
 * in the name, the activity label, one row per tribe, the shelter and workforce figures and the
 * crime view models, then rolls the panel in. Hide and OnDestroy also drop the stored cluster.
 */
using System.Collections.Generic;
using UnityEngine;
using PC.Citizens;
using TMPro;
using Zenject;
using UnityEngine.UI;
using PC.ViewModels;

namespace PC.UI
{
    public class PCUIClusterView : PCUIView
    {
        [SerializeField]
        private TextMeshProUGUI ClusterName;
        [SerializeField]
        private PCUIActivityLabel ClusterActivityLabel;

        [Inject]
        private PCClusterController ClusterController;

        [SerializeField]
        public PCUIAnimatedView AnimationController;
        [SerializeField]
        private RectTransform TribeEntityContent;
        [SerializeField]
        private PCClusterCrimeManagerViewModel CrimeInfoViewModel;
        [SerializeField]
        private PCClusterCrimeManagerViewModel CrimeBarViewModel;

        [SerializeField]
        private List<PCUIClusterTribeView> TribeEntities = new List<PCUIClusterTribeView>();
        [SerializeField]
        private PCUIClusterTribeView TribeEntityPrefab;

        [SerializeField]
        private PCUIBasicLabel AvaiableShelterLabel;
        [SerializeField]
        private PCUIBasicLabel AvaiableWorkplacesLabel;

        private PCCluster Cluster;


        /// <summary>
        /// With Cluster cleared, the next toggle of the same cluster opens the panel again instead
        /// of closing it.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            Cluster = null;
            CrimeBarViewModel.gameObject.SetActive(false);
            AnimationController.TryRollOut();
        }

        /// <summary>
        /// Zenject calls this after injection. It subscribes the toggle handler, which OnDestroy
        /// removes.
        /// </summary>
        [Inject]
        public void Initialize(PCClusterController clusterController)
        {
            ClusterController = clusterController;
            ClusterController.EventToggleClusterDetail += OnClusterViewToggle;
        }

        private void OnClusterViewToggle(PCCluster cluster)
        {
            // A repeated toggle for the cluster on display closes the panel instead of redrawing
            // it.
            if (Cluster == cluster)
            {
                Cluster = null;
                AnimationController.TryRollOut();
                return;
            }

            ShowCluster(cluster);
        }

        private void ShowCluster(PCCluster cluster)
        {
            Cluster = cluster;
            var citizenManager = Cluster.ClusterCitizenManager;

            // A null name shows as empty text.
            ClusterName.text = cluster.GetClusterName() ?? "";

            // The prefab is passed to Populate as the template and kept hidden itself.
            // SetupTribeElement shows each row built for a tribe.
            TribeEntityPrefab.Hide();
            Populate(TribeEntityPrefab, TribeEntityContent, citizenManager.Tribes, TribeEntities, SetupTribeElement);
            ClusterActivityLabel.SwitchActivity(cluster.IsActiveOrHasEncampment);

            AvaiableShelterLabel.SetValue($"{Cluster.GetShelterSlotsInClusterCount().ToString()} ({Cluster.GetAvailableShelterSlotsInClusterCount()} available)");
            AvaiableWorkplacesLabel.SetValue(Cluster.GetWorkforceSlotsInClusterCount().ToString() + " (" + Cluster.GetAvailableWorkforceSlotsInClusterCount().ToString() + " available)");

            AnimationController.TryRollIn(true);

            CrimeBarViewModel.gameObject.SetActive(true);

            CrimeInfoViewModel.Set(Cluster.ClusterCitizenManager.ClusterCrimeManager);
            CrimeBarViewModel.Set(Cluster.ClusterCitizenManager.ClusterCrimeManager);
        }

        private void SetupTribeElement(PCUIClusterTribeView view, PCCitizenTribe tribe)
        {
            view.Show();
            view.Setup(tribe, Cluster);
        }

        /// <summary>
        /// Unsubscribes so the controller keeps no handler pointing at a destroyed view.
        /// </summary>
        protected override void OnDestroy()
        {
            if (ClusterController != null)
            {
                ClusterController.EventToggleClusterDetail -= OnClusterViewToggle;
                ClusterController = null;
            }

            Cluster = null;
            base.OnDestroy();
        }
    }
}
