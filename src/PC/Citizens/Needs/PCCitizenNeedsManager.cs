using System.Collections.Generic;
using System.Linq;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The needs of one citizen: each tick they drop, the statuses of the thresholds they are
    /// under are given to the citizen and those they are back over taken away; a lethal need that
    /// drops to nothing kills it; an activity the citizen does raises its need when it ends.
    /// </summary>
    public class PCCitizenNeedsManager
    {
        private readonly PCCitizen Owner;
        private readonly PCCitizenNeedsDataManager NeedsDataManager;
        private readonly List<PCCitizenNeedInstance> Needs;

        public PCCitizenNeedActivityExecutionData CurrentExecutionCommand { get; private set; }

        public PCCitizenNeedsManager(PCCitizen owner, PCCitizenNeedsDataManager needsDataManager)
        {
            Owner = owner;
            NeedsDataManager = needsDataManager;
            Needs = needsDataManager.NeedAssetSet.Needs.Where(n => n).Select(n => new PCCitizenNeedInstance(owner, n)).ToList();
            RefreshStatuses();
        }

        /// <summary>
        /// Starts the given activity unless one is running.
        /// </summary>
        public void StartActivity(PCCitizenActivityAsset activity)
        {
            if (CurrentExecutionCommand == null && activity)
            {
                NeedsDataManager.GetState().ActivitiesFulfillmentsByID.TryGetValue(activity.Data.ID, out var fulfillment);
                CurrentExecutionCommand = new PCCitizenNeedActivityExecutionData(new PCCitizenActivityInstance(activity), fulfillment);
            }
        }

        public void Tick()
        {
            foreach (var need in Needs)
            {
                need.Change(-need.Asset.Data.DecayPerTick);
            }
            if (CurrentExecutionCommand != null)
            {
                CurrentExecutionCommand.Tick();
                if (CurrentExecutionCommand.IsFinished)
                {
                    var data = CurrentExecutionCommand.ActivityInstance.Asset.Data;
                    Needs.FirstOrDefault(n => n.Asset.Data.ID == data.NeedID)?.Change(data.Amount);
                    CurrentExecutionCommand = null;
                }
            }
            RefreshStatuses();
            if (Needs.Any(n => n.Asset.Data.Lethal && n.Value <= 0f))
            {
                Owner.Die();
            }
        }

        private void RefreshStatuses()
        {
            foreach (var need in Needs)
            {
                foreach (var (threshold, statusId) in need.Asset.Data.StatusesThreshold)
                {
                    var status = NeedsDataManager.GetStatusInstanceByID(statusId);
                    if (need.Value < threshold)
                    {
                        Owner.StatusManager.AddStatus(status);
                    }
                    else if (status)
                    {
                        Owner.StatusManager.RemoveStatus(status);
                    }
                }
            }
        }
    }
}
