/*
 * Lets the player plan citizen moves between two clusters, one row per tribe, and then commit
 * them. The cluster controller's show event stores both clusters, starts a transfer simulation on
 * both citizen managers and builds the rows. Each row's refresh event then rebuilds the labels and
 * rows from the rows' current counts. Accept turns each row's signed counts into per-tribe lists
 * for each direction and hands them to the managers. Accept always ends in Hide, and Cancel (also
 * bound to the controller's hide event) calls Hide when the view is shown. Hide unsets the managed
 * cluster, zeroes every row and clears both simulations.
 */
using PC.Citizens;
using PC.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUIClusterTransferView : PCUIViewExpanded
    {
        [Inject]
        private PCClusterController ClusterController;
        [Inject]
        private PCUIBillboardsView BillboardsView = null;
        [Header("Cluster One Labels")]
        [SerializeField]
        private TextMeshProUGUI ClusterOneNameHeader;
        [SerializeField]
        private PCUIBasicLabel CitizenClusterOneLabel;
        [SerializeField]
        private PCUIBasicLabel ShelterSlotsClusterOneLabel;
        [SerializeField]
        private PCUIBasicLabel WorkforceSlotsClusterOneLabel;

        [Header("Cluster Two Labels")]
        [SerializeField]
        private TextMeshProUGUI ClusterTwoNameHeader;
        [SerializeField]
        private PCUIBasicLabel CitizenClusterTwoLabel;
        [SerializeField]
        private PCUIBasicLabel ShelterSlotsClusterTwoLabel;
        [SerializeField]
        private PCUIBasicLabel WorkforceSlotsCLusterTwoLabel;

        [Header("Transfer Elements")]
        [SerializeField]
        private PCUIClusterTransferElement TransferElement;
        [SerializeField]
        private RectTransform ElementsRoot;
        [SerializeField]
        private RectTransform ButtonsContainer;

        [SerializeField]
        private Button AcceptButton;
        [SerializeField]
        private Button CancelButton;

        [SerializeField]
        private PCClusterCrimeManagerViewModel ClusterOneCrimeBar;
        [SerializeField]
        private PCClusterCrimeManagerViewModel ClusterOneCrimeInfo;
        [SerializeField]
        private PCClusterCrimeManagerViewModel ClusterTwoCrimeBar;
        [SerializeField]
        private PCClusterCrimeManagerViewModel ClusterTwoCrimeInfo;

        /// <summary>
        /// Every row ever added, the template included. Clear walks this list so no row keeps stale
        /// counts after hiding.
        /// </summary>
        private List<PCUIClusterTransferElement> TransferElements = new List<PCUIClusterTransferElement>();
        /// <summary>
        /// The rows set up by the latest Refresh, keyed by element. Reads in this class use only
        /// the keys.
        /// </summary>
        private Dictionary<PCUIClusterTransferElement, PCCitizenTribe> TribesByTransferElements = new Dictionary<PCUIClusterTransferElement, PCCitizenTribe>();

        private PCCluster FromCluster;
        private PCCluster ToCluster;

        /// <summary>
        /// Only the template row is initialized here. Rows set up through Populate are initialized
        /// in SetupTransferElement.
        /// </summary>
        public void Initialize()
        {
            ClusterController.EventShowClusterTransfer += OnShowClusterTransfer;
            ClusterController.EventHideClusterTransfer += OnCancel;

            AcceptButton.onClick.AddListener(OnAccept);
            CancelButton.onClick.AddListener(OnCancel);

            TransferElement.Initialize();
        }

        private void OnShowClusterTransfer(PCCluster fromCluster, PCCluster toCluster)
        {
            FromCluster = fromCluster;
            ToCluster = toCluster;

            VMFixedTooltipController.Get().HideSpecialTooltip(ETooltipType.BELIEF_BUILDING_TOOLTIP);

            FromCluster.ClusterCitizenManager.PrepareTransferSimulation();
            // Hide clears these simulations again on both clusters.
            ToCluster.ClusterCitizenManager.PrepareTransferSimulation();

            Show();
            Refresh();
        }

        public void Refresh()
        {
            // SetupLabels runs before the dictionary is cleared, so it sums the rows from the
            // previous Refresh. On opening, that sum is 0, because Hide zeroed every row.
            SetupLabels();

            TribesByTransferElements.Clear();

            // Puts the template itself into the list Populate works on, so Clear also reaches it.
            if (!TransferElements.Contains(TransferElement))
                TransferElements.Add(TransferElement);

            // A copy of the manager's list, to which the other district's tribes are appended.
            List<PCCitizenTribe> tribesInBothClusters = FromCluster.ClusterCitizenManager.Tribes.ToList();
            // Keeps FromCluster's order and appends only the ToCluster tribes not yet listed, so a
            // tribe present in both clusters gets one row.
            tribesInBothClusters.AddRange(ToCluster.ClusterCitizenManager.Tribes.Where(tribe => !tribesInBothClusters.Contains(tribe)));

            Populate(TransferElement, ElementsRoot, tribesInBothClusters, TransferElements, SetupTransferElement);
            // Keeps the Accept/Cancel container after the row objects in the layout.
            ButtonsContainer.SetAsLastSibling();

            BillboardsView.DragAndDropVisualization.Show(true, true);

            ClusterOneCrimeBar.Set(FromCluster.ClusterCitizenManager.ClusterCrimeManager);
            ClusterOneCrimeInfo.Set(FromCluster.ClusterCitizenManager.ClusterCrimeManager);

            ClusterTwoCrimeBar.Set(ToCluster.ClusterCitizenManager.ClusterCrimeManager);
            ClusterTwoCrimeInfo.Set(ToCluster.ClusterCitizenManager.ClusterCrimeManager);
        }

        private void SetupLabels()
        {
            // Example: FromCluster has 10 citizens and ToCluster 6, and the rows'
            // FromClusterTransferCount values sum to -3. The labels then read 7 and 9, previewing
            // the counts after accepting.
            int clusterOneTransferCitizenCount = FromCluster.ClusterCitizenManager.Citizens.Count + GetTotalFirstClusterTransferCount();
            int clusterTwoTransferCitizenCount = ToCluster.ClusterCitizenManager.Citizens.Count - GetTotalFirstClusterTransferCount();

            ClusterOneNameHeader.text = FromCluster.GetClusterName();
            CitizenClusterOneLabel.SetValue(clusterOneTransferCitizenCount.ToString());
            ShelterSlotsClusterOneLabel.SetValue($"{FromCluster.GetShelterSlotsInClusterCount().ToString()} ({FromCluster.GetAvailableShelterSlotsInClusterCount()} available)");
            WorkforceSlotsClusterOneLabel.SetValue(FromCluster.GetWorkforceSlotsInClusterCount().ToString() + " (" + FromCluster.GetAvailableWorkforceSlotsInClusterCount().ToString() + " available)");

            ClusterTwoNameHeader.text = ToCluster.GetClusterName();
            CitizenClusterTwoLabel.SetValue(clusterTwoTransferCitizenCount.ToString());
            ShelterSlotsClusterTwoLabel.SetValue($"{ToCluster.GetShelterSlotsInClusterCount().ToString()} ({ToCluster.GetAvailableShelterSlotsInClusterCount()} available)");
            WorkforceSlotsCLusterTwoLabel.SetValue(ToCluster.GetWorkforceSlotsInClusterCount().ToString() + " (" + ToCluster.GetAvailableWorkforceSlotsInClusterCount().ToString() + " available)");
        }

        /// <summary>
        /// Runs for each row on every Refresh. Dictionary.Add throws if the same element arrives
        /// twice, which is why Refresh clears the dictionary before each pass.
        /// </summary>
        private void SetupTransferElement(PCUIClusterTransferElement transferElement, PCCitizenTribe tribe)
        {
            transferElement.Setup(FromCluster, ToCluster, tribe);
            transferElement.Initialize();
            TribesByTransferElements.Add(transferElement, tribe);

            // Removing before adding leaves exactly one subscription, however often the row is set
            // up.
            transferElement.EventRefreshView -= Refresh;
            transferElement.EventRefreshView += Refresh;
        }

        private void OnAccept()
        {
            ClusterController.UnsetCurrentlyManagedCluster();

            List<Tuple<PCCitizenTribe, int>> CitizensToTransferToToCluster = new List<Tuple<PCCitizenTribe, int>>();
            List<Tuple<PCCitizenTribe, int>> CitizensToTransferToFromCluster = new List<Tuple<PCCitizenTribe, int>>();

            // A negative FromClusterTransferCount means the net flow is toward ToCluster, so the
            // positive mirror count goes to that list. Otherwise the row's count, possibly 0, goes
            // to the list for FromCluster. Example: From -2 and To 2 yield (tribe, 2) for
            // ToCluster.
            foreach (var element in TribesByTransferElements.Keys)
            {
                if (element.FromClusterTransferCount < 0)
                {
                    var tuple = new Tuple<PCCitizenTribe, int>(element.Tribe, element.ToClusterTransferCount);
                    CitizensToTransferToToCluster.Add(tuple);
                }
                else
                {
                    var tuple = new Tuple<PCCitizenTribe, int>(element.Tribe, element.FromClusterTransferCount);
                    CitizensToTransferToFromCluster.Add(tuple);
                }
            }

            FromCluster.ClusterCitizenManager.TransferCitizens(
                ToCluster,
                CitizensToTransferToToCluster
            );

            ToCluster.ClusterCitizenManager.TransferCitizens(
                FromCluster,
                CitizensToTransferToFromCluster
            );

            // Hide then zeroes the rows and clears both transfer simulations.
            Hide();
            BillboardsView.DragAndDropVisualization.Show(false, false);
        }

        /// <summary>
        /// A positive result means the rows' net flow is toward FromCluster. The result is 0 when
        /// no rows are set up.
        /// </summary>
        private int GetTotalFirstClusterTransferCount()
        {
            int count = 0;
            if (TribesByTransferElements != null && TribesByTransferElements.Count > 0)
            {
                foreach (var trans in TribesByTransferElements.Keys)
                {
                    count += trans.FromClusterTransferCount;
                }
            }
            return count;
        }

        /// <summary>
        /// Also bound to the controller's hide event, so it can run while the view is hidden or
        /// before any clusters were set. That is why the IsShown and null checks are needed.
        /// </summary>
        private void OnCancel()
        {
            ClusterController.UnsetCurrentlyManagedCluster();

            if (IsShown) Hide();

            // When the view was shown, Hide has already cleared both transfer simulations, so
            // crime is refreshed after that.
            if (FromCluster != null)
            {
                FromCluster.ClusterCitizenManager.ClusterCrimeManager.RefreshCrime(false, false);
            }

            if (ToCluster != null)
            {
                ToCluster.ClusterCitizenManager.ClusterCrimeManager.RefreshCrime(false, false);
            }

            BillboardsView.DragAndDropVisualization.Show(false, false);
        }

        /// <summary>
        /// The clusters stay assigned after hiding; only the rows and the simulations are reset.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            ClusterController.UnsetCurrentlyManagedCluster();
            BillboardsView.DragAndDropVisualization.Show(false, false);
            Clear();
            if (ToCluster) ToCluster.ClusterCitizenManager.ClearTransferSimulation();
            if (FromCluster) FromCluster.ClusterCitizenManager.ClearTransferSimulation();
        }

        private void Clear()
        {
            foreach (var element in TransferElements)
            {
                element.Clear();
            }
        }
    }
}
