using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens.Needs;

namespace PC.Citizens
{
    /// <summary>
    /// The citizens of a tribe: when it arrived, its deaths and the counts of its citizens by
    /// state and status; raises an event when its citizens change.
    /// </summary>
    public class PCCitizenTribeCitizensManager
    {
        private readonly PCCitizenTribe Tribe;

        /// <summary>
        /// The tick the tribe arrived at, -1 before it has arrived.
        /// </summary>
        public int ArriveTick { get; private set; } = -1;
        public bool HasArrived => ArriveTick >= 0;

        /// <summary>
        /// Deaths since the death notification was last dismissed.
        /// </summary>
        public int CitizenDeathsCountForNotification { get; private set; }
        public int TotalCitizenDeathsInCurrentMonthCount { get; private set; }

        public event Action CitizenCountUpdated;

        public PCCitizenTribeCitizensManager(PCCitizenTribe tribe)
        {
            Tribe = tribe;
        }

        public void Arrive(int tick)
        {
            if (!HasArrived)
            {
                ArriveTick = tick;
            }
        }

        public void AddCitizen(PCCitizen citizen)
        {
            Tribe.Citizens.Add(citizen);
            citizen.StatusManager.EventStatusAdded += OnStatusChanged;
            citizen.StatusManager.EventStatusRemoved += OnStatusChanged;
            CitizenCountUpdated?.Invoke();
        }

        public void RemoveDeadCitizen(PCCitizen citizen)
        {
            if (Tribe.Citizens.Remove(citizen))
            {
                citizen.StatusManager.EventStatusAdded -= OnStatusChanged;
                citizen.StatusManager.EventStatusRemoved -= OnStatusChanged;
                CitizenDeathsCountForNotification++;
                TotalCitizenDeathsInCurrentMonthCount++;
                CitizenCountUpdated?.Invoke();
            }
        }

        public void ResetDeathsForNotification() => CitizenDeathsCountForNotification = 0;

        public void StartNewMonth() => TotalCitizenDeathsInCurrentMonthCount = 0;

        public int GetTotalCitizensCount() => Tribe.Citizens.Count;

        public List<PCCitizen> GetIdleCitizens() => Tribe.Citizens.Where(c => c.IsIdle()).ToList();

        public int GetFreeCitizensCount() => Tribe.Citizens.Count(c => c.IsIdle());

        public int GetTotalCitizensWithActiveStatus(PCCitizenStatusInstance status) => Tribe.Citizens.Count(c => c.StatusManager.HasActiveStatus(status));

        public int GetTotalCitizensWithActiveStatus(string statusId) => Tribe.Citizens.Count(c => c.StatusManager.HasActiveStatus(statusId));

        public int GetTotalCitizensWithActiveStatusCategory(string categoryId) => Tribe.Citizens.Count(c => c.StatusManager.HasActiveStatusOfCategory(categoryId));

        /// <summary>
        /// The ids of the statuses of the category that some citizen of the tribe has.
        /// </summary>
        public List<string> GetAllActivatedStatusesForCategory(string categoryId) =>
            Tribe.Citizens.SelectMany(c => c.StatusManager.Statuses).Where(s => s.CategoryAsset && s.CategoryAsset.Data.ID == categoryId)
                .Select(s => s.GetId()).Distinct().ToList();

        public bool AnyActiveStatusWithTierType(PCDataCitizenStatusesTuple.ETier tier) =>
            Tribe.Citizens.Any(c => c.StatusManager.Statuses.Any(s => s.Data.Tier == tier));

        private void OnStatusChanged(PCCitizenStatusManager statusManager, PCCitizenStatusInstance status) => Tribe.TribeUnrest.RequestRecalculate();
    }
}
