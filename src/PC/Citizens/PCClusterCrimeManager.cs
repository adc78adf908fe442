using System;
using System.Linq;

namespace PC.Citizens
{
    /// <summary>
    /// The crime of a district: the total from its homeless and idle citizens, 0 to 100, and what
    /// is left of it after the district's service workers.
    /// </summary>
    public class PCClusterCrimeManager
    {
        private readonly PCClusterCitizenManager ClusterCitizenManager;

        public float TotalCrimeValue { get; private set; }
        public float CrimeValue { get; private set; }

        public event Action EventCrimeChanged;

        public PCClusterCrimeManager(PCClusterCitizenManager clusterCitizenManager)
        {
            ClusterCitizenManager = clusterCitizenManager;
        }

        /// <summary>
        /// Recalculates the crime, with the prepared transfers counted if asked, and raises the
        /// change event if asked.
        /// </summary>
        public void RefreshCrime(bool raiseEvent, bool withTransferSimulation)
        {
            var manager = ClusterCitizenManager;
            int citizens = manager.GetSimulatedCitizenCount(withTransferSimulation);
            int idle = manager.IdleCitizens.Count;
            int homeless = manager.HomelessCitizens.Count;
            int serviceWorkers = manager.Citizens.Count(c => c.Workplace && c.Workplace.AffectsOtherStructures);
            TotalCrimeValue = citizens == 0 ? 0f : Math.Min(100f, 100f * (homeless + idle) / (2f * citizens));
            CrimeValue = citizens == 0 ? 0f : Math.Max(0f, TotalCrimeValue - 100f * serviceWorkers / citizens);
            if (raiseEvent)
            {
                EventCrimeChanged?.Invoke();
            }
        }
    }
}
