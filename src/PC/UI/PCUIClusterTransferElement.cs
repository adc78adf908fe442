/*
 * Tracks, for one tribe, a planned net movement of citizens between two clusters, and redraws the
 * controls that change it. The two public counts form a signed pair: each click raises one and
 * lowers the other, so they stay negatives of each other until Clear sets both to zero. Setup
 * binds the clusters and the tribe, then redraws. Each click goes through AddToCluster, which
 * moves the count and records the step on the source cluster's citizen manager; unless it is
 * batching, it also raises EventRefreshView and redraws. UpdateTransferPresentation decides
 * whether idle or working citizens are offered next and stores that choice in flags that the
 * TryAdd methods read.
 */
using System;
using PC.Citizens;
using TMPro;
using UnityEngine;
using VM;

namespace PC.UI
{
    public class PCUIClusterTransferElement : PCUIView
    {
        /// <summary>
        /// Net number of citizens of Tribe headed from FromCluster to ToCluster. It is negative
        /// when the net flow runs the other way.
        /// </summary>
        [HideInInspector]
        public int ToClusterTransferCount { get; private set; } = 0;
        /// <summary>
        /// Mirror of ToClusterTransferCount: positive when the net flow is toward FromCluster.
        /// </summary>
        [HideInInspector]
        public int FromClusterTransferCount { get; private set; } = 0;
        /// <summary>
        /// Raised after each click that changes the counts, so the owning view can redraw its
        /// totals. Clear drops every subscriber.
        /// </summary>
        public event Action EventRefreshView;

        /// <summary>
        /// Upper bound on steps per "add many" click. The loop also stops early once no citizen is
        /// left to move.
        /// </summary>
        [SerializeField]
        private int AddManyCount;
        [SerializeField]
        private PCUIBasicButton FromClusterAddButton;
        [SerializeField]
        private VMFixedTooltip FromClusterAddTooltip;
        [SerializeField]
        private PCUIBasicButton ToClusterAddButton;
        [SerializeField]
        private VMFixedTooltip ToClusterAddTooltip;
        [SerializeField]
        private PCUIBasicButton FromClusterAddManyButton;
        [SerializeField]
        private VMFixedTooltip FromClusterAddManyTooltip;
        [SerializeField]
        private PCUIBasicButton ToClusterAddManyButton;
        [SerializeField]
        private VMFixedTooltip ToClusterAddManyTooltip;

        [SerializeField]
        private TextMeshProUGUI CitizenTransferCountText;
        [SerializeField]
        private RectTransform TransferPresentationRoot;
        [SerializeField]
        private RectTransform TransferVisual;
        [SerializeField]
        private VMFixedTooltip TransferTooltip;

        /// <summary>
        /// Public so the owning view can read which tribe this element's counts belong to when the
        /// transfers are accepted.
        /// </summary>
        [HideInInspector]
        public PCCitizenTribe Tribe = null;

        private PCCluster FromCluster;
        private PCCluster ToCluster;

        private bool Initialized = false;
        /// <summary>
        /// UpdateTransferPresentation sets this when FromCluster has no idle citizens of the tribe
        /// left beyond the pending count. TryAddToToCluster then checks its limit against all
        /// citizens instead of only idle ones.
        /// </summary>
        private bool TransferWorkingCitizensToToCluster = false;
        private bool TransferWorkingCitizensToFromCluster = false;

        /// <summary>
        /// The guard lets callers run this on every setup without subscribing the click handlers
        /// more than once.
        /// </summary>
        public void Initialize()
        {
            if (Initialized) return;
            Initialized = true;

            FromClusterAddButton.Initialize(true);
            ToClusterAddButton.Initialize(true);
            FromClusterAddManyButton.Initialize(true);
            ToClusterAddManyButton.Initialize(true);

            FromClusterAddButton.SimpleClickAction += AddToFromCluster;
            ToClusterAddButton.SimpleClickAction += AddToToCluster;
            FromClusterAddManyButton.SimpleClickAction += AddManyToFromCluster;
            ToClusterAddManyButton.SimpleClickAction += AddManyToToCluster;
        }

        /// <summary>
        /// Counts are not reset here, only in Clear, so a pending transfer survives rebinding the
        /// same element. Both clusters must be non-null, because the redraw queries both.
        /// </summary>
        public void Setup(PCCluster fromCluster, PCCluster toCluster, PCCitizenTribe tribe)
        {
            FromCluster = fromCluster;
            ToCluster = toCluster;
            Tribe = tribe;

            UpdateTransferPresentation();
            Refresh();
        }

        private void Refresh()
        {
            UpdateTransferPresentation();
        }

        /// <summary>
        /// These single-step handlers check no limits themselves. Whether they can be clicked
        /// depends on the interactable state set in UpdateTransferPresentation.
        /// </summary>
        private void AddToFromCluster() => AddToCluster(FromCluster);
        private void AddToToCluster() => AddToCluster(ToCluster);

        /// <summary>
        /// A step is allowed while the net count toward ToCluster is below what FromCluster can
        /// give. That is all citizens of the tribe when the working flag is set, and only idle ones
        /// otherwise. Example: with 3 idle citizens, a count of 2 adds a step; a count of 3 returns
        /// false.
        /// </summary>
        private bool TryAddToToCluster(bool sendCallback = true)
        {
            if (ToClusterTransferCount < (TransferWorkingCitizensToToCluster ? FromCluster.ClusterCitizenManager.GetCitizenOfTribeCount(Tribe, true) : FromCluster.ClusterCitizenManager.GetIdleCitizenOfTribeCount(Tribe, true)))
            {
                AddToCluster(ToCluster, sendCallback);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of TryAddToToCluster, limited by what ToCluster holds and by the FromCluster
        /// working flag.
        /// </summary>
        private bool TryAddToFromCluster(bool sendCallback = true)
        {
            if (FromClusterTransferCount < (TransferWorkingCitizensToFromCluster ? ToCluster.ClusterCitizenManager.GetCitizenOfTribeCount(Tribe, true) : ToCluster.ClusterCitizenManager.GetIdleCitizenOfTribeCount(Tribe, true)))
            {
                AddToCluster(FromCluster, sendCallback);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clicking toward one cluster while the net flow runs the other way undoes a step instead.
        /// Example: From -2 and To 2; clicking toward FromCluster gives From -1 and To 1.
        /// </summary>
        private void AddToCluster(PCCluster cluster, bool sendCallback = true)
        {
            var otherCluster = cluster == FromCluster ? ToCluster : FromCluster;
            IncrementClusterCount(cluster);
            // The record goes to the manager of the cluster the citizen leaves, along with the
            // destination and the tribe.
            otherCluster.ClusterCitizenManager.CacheTransferData(cluster, Tribe);

            // Batched callers pass false, then raise the event and redraw once after their loop.
            if (sendCallback)
            {
                EventRefreshView?.Invoke();
                Refresh();
            }
        }

        /// <summary>
        /// The working flag keeps the value it had when the loop started, because only the redraw
        /// that follows recomputes it. Example: AddManyCount 5, 3 idle citizens and a count of 0
        /// add three steps; the fourth check fails and the loop stops.
        /// </summary>
        private void AddManyToFromCluster()
        {
            for (int i = 0; i < AddManyCount; i++)
            {
                if (!TryAddToFromCluster(false)) break;
            }
            EventRefreshView?.Invoke();
            Refresh();
        }

        private void AddManyToToCluster()
        {
            for (int i = 0; i < AddManyCount; i++)
            {
                if (!TryAddToToCluster(false)) break;
            }
            EventRefreshView?.Invoke();
            Refresh();
        }

        /// <summary>
        /// Keeps the two counts summing to zero, so the sign of either one gives the direction of
        /// the net flow.
        /// </summary>
        private void IncrementClusterCount(PCCluster cluster)
        {
            if (cluster == FromCluster)
            {
                FromClusterTransferCount++;
                ToClusterTransferCount--;
            }
            else
            {
                FromClusterTransferCount--;
                ToClusterTransferCount++;
            }
        }

        /// <summary>
        /// For each direction, compares the pending count with two limits: all citizens of the
        /// tribe, and idle citizens only. Each direction then falls into one of three states.
        /// Either nothing is left to move, or idle citizens are available (white buttons, idle
        /// mode), or only working citizens are left (red buttons, working mode, buttons forced
        /// interactable).
        /// </summary>
        private void UpdateTransferPresentation()
        {
            // Calculate can transfer
            bool canTransferToToCluster = ToClusterTransferCount < FromCluster.ClusterCitizenManager.GetCitizenOfTribeCount(Tribe, true);
            bool canTransferToFromCluster = FromClusterTransferCount < ToCluster.ClusterCitizenManager.GetCitizenOfTribeCount(Tribe, true);

            bool canTransferIdleToFromCluster = FromClusterTransferCount < ToCluster.ClusterCitizenManager.GetIdleCitizenOfTribeCount(Tribe, true);
            bool canTransferIdleToToCluster = ToClusterTransferCount < FromCluster.ClusterCitizenManager.GetIdleCitizenOfTribeCount(Tribe, true);

            // Can transfer
            FromClusterAddButton.SetInteractable(canTransferIdleToFromCluster);
            FromClusterAddManyButton.SetInteractable(canTransferIdleToFromCluster);
            ToClusterAddButton.SetInteractable(canTransferIdleToToCluster);
            ToClusterAddManyButton.SetInteractable(canTransferIdleToToCluster);

            // Transfer logic
            string fromClusterName = FromCluster.GetClusterName();
            string toClusterName = ToCluster.GetClusterName();

            // To cluster
            if (!canTransferToToCluster)
            {
                TransferWorkingCitizensToToCluster = false;

                ToClusterAddTooltip.SetText($"There are no people of {Tribe.GetName()} to transfer from {fromClusterName}");
                ToClusterAddTooltip.SetTextInGame();

                ToClusterAddManyButton.SetInteractable(false);

                ToClusterAddManyTooltip.SetText($"There are no people of {Tribe.GetName()} to transfer from {fromClusterName}");
                ToClusterAddManyTooltip.SetTextInGame();
            }
            else if (canTransferIdleToToCluster)
            {
                TransferWorkingCitizensToToCluster = false;

                ToClusterAddButton.SetBackgroundColor(Color.white);
                ToClusterAddTooltip.SetText($"Transfer idle citizen");
                ToClusterAddTooltip.SetTextInGame();

                ToClusterAddManyButton.SetBackgroundColor(Color.white);
                ToClusterAddManyButton.SetInteractable(true);
                ToClusterAddManyTooltip.SetText($"Transfer up to {AddManyCount} idle citizens");
                ToClusterAddManyTooltip.SetTextInGame();
            }
            else
            {
                TransferWorkingCitizensToToCluster = true;

                ToClusterAddButton.SetBackgroundColor(Color.red);
                ToClusterAddTooltip.SetText($"Transfer working citizen");
                ToClusterAddTooltip.SetTextInGame();
                ToClusterAddButton.SetInteractable(true);

                ToClusterAddManyButton.SetInteractable(true);
                ToClusterAddManyButton.SetBackgroundColor(Color.red);
                ToClusterAddManyTooltip.SetText($"Transfer up to {AddManyCount} working citizens");
                ToClusterAddManyTooltip.SetTextInGame();
            }

            // From cluster
            if (!canTransferToFromCluster)
            {
                TransferWorkingCitizensToFromCluster = false;

                FromClusterAddTooltip.SetText($"There are no people of {Tribe.GetName()} to transfer from {toClusterName}");
                FromClusterAddTooltip.SetTextInGame();

                FromClusterAddManyButton.SetInteractable(false);

                FromClusterAddManyTooltip.SetText($"There are no people of {Tribe.GetName()} to transfer from {toClusterName}");
                FromClusterAddManyTooltip.SetTextInGame();
            }
            else if (canTransferIdleToFromCluster)
            {
                TransferWorkingCitizensToFromCluster = false;

                FromClusterAddButton.SetBackgroundColor(Color.white);
                FromClusterAddTooltip.SetText($"Transfer idle citizen");
                FromClusterAddTooltip.SetTextInGame();

                FromClusterAddManyButton.SetBackgroundColor(Color.white);
                FromClusterAddManyButton.SetInteractable(true);
                FromClusterAddManyTooltip.SetText($"Transfer up to {AddManyCount} idle citizens");
                FromClusterAddManyTooltip.SetTextInGame();
            }
            else
            {
                TransferWorkingCitizensToFromCluster = true;

                FromClusterAddButton.SetBackgroundColor(Color.red);
                FromClusterAddTooltip.SetText($"Transfer working citizen");
                FromClusterAddTooltip.SetTextInGame();
                FromClusterAddButton.SetInteractable(true);

                FromClusterAddManyButton.SetBackgroundColor(Color.red);
                FromClusterAddManyButton.SetInteractable(true);
                FromClusterAddManyTooltip.SetText($"Transfer up to {AddManyCount} working citizens");
                FromClusterAddManyTooltip.SetTextInGame();
            }

            // Presentation
            bool transferToCluster = ToClusterTransferCount > FromClusterTransferCount;
            bool transferFromCluster = ToClusterTransferCount < FromClusterTransferCount;

            if (transferToCluster)
            {
                CitizenTransferCountText.text = ToClusterTransferCount.ToString();
                TransferPresentationRoot.gameObject.SetActive(true);
                TransferVisual.localScale = new Vector3(1, 1, 1);
                TransferTooltip.SetText($"{ToClusterTransferCount} citizens will transfer to {toClusterName} after accepting");
                TransferTooltip.SetTextInGame();
            }
            else if (transferFromCluster)
            {
                CitizenTransferCountText.text = FromClusterTransferCount.ToString();
                TransferPresentationRoot.gameObject.SetActive(true);
                // Mirroring the arrow on its x-axis shows the flow going toward FromCluster.
                TransferVisual.localScale = new Vector3(-1, 1, 1);
                TransferTooltip.SetText($"{FromClusterTransferCount} citizens will transfer to {fromClusterName} after accepting");
                TransferTooltip.SetTextInGame();
            }
            else
                TransferPresentationRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Zeroes the pending transfer and unsubscribes every listener. The owning view subscribes
        /// again when it next sets the element up.
        /// </summary>
        public void Clear()
        {
            FromClusterTransferCount = 0;
            ToClusterTransferCount = 0;
            EventRefreshView = null;
        }
    }
}
