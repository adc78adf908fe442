/*
 * Tracks the statuses one citizen has now and raises an event, with itself and the status, for
 * each status really added or removed. Adding ignores a missing or already listed status, and
 * removal fires only for a listed one, so listeners never get a duplicate or phantom event. Clear
 * goes through RemoveStatus so every removal is announced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The statuses a citizen has now, raising an event for each one added or removed.
    /// </summary>
    public class PCCitizenStatusManager
    {
        private readonly List<PCCitizenStatusInstance> ActiveStatuses = new List<PCCitizenStatusInstance>();

        public event Action<PCCitizenStatusManager, PCCitizenStatusInstance> EventStatusAdded;
        public event Action<PCCitizenStatusManager, PCCitizenStatusInstance> EventStatusRemoved;

        public PCCitizen Owner { get; }

        public PCCitizenStatusManager(PCCitizen owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// The active statuses that count as a problem, the worst first.
        /// </summary>
        public IReadOnlyCollection<PCCitizenStatusInstance> ActiveStatusesFilteredByTiersAvailability =>
            ActiveStatuses.Where(s => s.Data.Tier != PCDataCitizenStatusesTuple.ETier.Positive).OrderByDescending(s => s.ProblemTier).ToList();

        /// <summary>
        /// A live view of the same list rather than a copy, so it changes as statuses are added or
        /// removed.
        /// </summary>
        public IReadOnlyList<PCCitizenStatusInstance> Statuses => ActiveStatuses;

        public bool HasActiveStatus(PCCitizenStatusInstance status) => ActiveStatuses.Contains(status);

        public bool HasActiveStatus(string statusId) => ActiveStatuses.Any(s => s.GetId() == statusId);

        /// <summary>
        /// Statuses without a category asset never match.
        /// </summary>
        public bool HasActiveStatusOfCategory(string categoryId) => ActiveStatuses.Any(s => s.CategoryAsset && s.CategoryAsset.Data.ID == categoryId);

        public void AddStatus(PCCitizenStatusInstance status)
        {
            if (status && !ActiveStatuses.Contains(status))
            {
                ActiveStatuses.Add(status);
                EventStatusAdded?.Invoke(this, status);
            }
        }

        public void RemoveStatus(PCCitizenStatusInstance status)
        {
            if (ActiveStatuses.Remove(status))
            {
                EventStatusRemoved?.Invoke(this, status);
            }
        }

        public void Clear()
        {
            // Iterates a copy because RemoveStatus shrinks the list being emptied.
            foreach (var status in ActiveStatuses.ToList())
            {
                RemoveStatus(status);
            }
        }
    }
}
