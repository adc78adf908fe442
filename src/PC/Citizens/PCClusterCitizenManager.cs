using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The citizens of one district: who is idle, homeless, sick or travelling, their tribes and
    /// crime, and the transfers of citizens to another district, prepared first as a simulation.
    /// </summary>
    public class PCClusterCitizenManager : ScriptableObject
    {
        private readonly Dictionary<PCCitizenTribe, int> IncomingTransfers = new Dictionary<PCCitizenTribe, int>();

        public PCCluster Cluster { get; private set; }
        public readonly List<PCCitizen> Citizens = new List<PCCitizen>();
        public PCClusterCrimeManager ClusterCrimeManager { get; private set; }

        /// <summary>
        /// The citizens of each tribe prepared to leave for another district.
        /// </summary>
        public Dictionary<PCCitizenTribe, int> TransferCache { get; } = new Dictionary<PCCitizenTribe, int>();

        public event Action EventIdleCitizenCountChanged;

        public static PCClusterCitizenManager Create(PCCluster cluster)
        {
            var manager = CreateInstance<PCClusterCitizenManager>();
            manager.name = cluster ? cluster.name : "District";
            manager.Cluster = cluster;
            manager.ClusterCrimeManager = new PCClusterCrimeManager(manager);
            return manager;
        }

        public List<PCCitizen> IdleCitizens => Citizens.Where(c => c.IsIdle()).ToList();

        public List<PCCitizen> HomelessCitizens => Citizens.Where(c => !c.Residence).ToList();

        /// <summary>
        /// The tribes with citizens in the district, a new list each time.
        /// </summary>
        public List<PCCitizenTribe> Tribes => Citizens.Select(c => c.Tribe).Distinct().ToList();

        /// <summary>
        /// The citizens here, less those prepared to leave if asked.
        /// </summary>
        public int GetCitizenCount(bool withTransferSimulation) =>
            Citizens.Count - (withTransferSimulation ? TransferCache.Values.Sum() : 0);

        public int GetTotalSickCitizens() => Citizens.Count(c => c.CitizenDiseaseManager.IsSick());

        public int GetTravelersCount() => Citizens.Count(c => c.PositionManager.IsChangingPosition());

        /// <summary>
        /// The tribe's citizens here, less those prepared to leave if asked.
        /// </summary>
        public int GetCitizenOfTribeCount(PCCitizenTribe tribe, bool withTransferSimulation) =>
            Citizens.Count(c => c.Tribe == tribe) - (withTransferSimulation ? Pending(TransferCache, tribe) : 0);

        public int GetIdleCitizenOfTribeCount(PCCitizenTribe tribe, bool withTransferSimulation) =>
            Math.Max(0, Citizens.Count(c => c.Tribe == tribe && c.IsIdle()) - (withTransferSimulation ? Pending(TransferCache, tribe) : 0));

        /// <summary>
        /// The tribe's citizens here after the prepared transfers both ways, if asked.
        /// </summary>
        public int GetSimulatedCitizenOfTribeCount(PCCitizenTribe tribe, bool withTransferSimulation) =>
            GetCitizenOfTribeCount(tribe, withTransferSimulation) + (withTransferSimulation ? Pending(IncomingTransfers, tribe) : 0);

        public int GetSimulatedCitizenCount(bool withTransferSimulation) =>
            Citizens.Count + (withTransferSimulation ? IncomingTransfers.Values.Sum() - TransferCache.Values.Sum() : 0);

        public void AddCitizen(PCCitizen citizen)
        {
            if (Citizens.Contains(citizen))
            {
                return;
            }
            Citizens.Add(citizen);
            citizen.SetClusterCitizenManager(this);
            RaiseIdleCitizenCountChanged();
        }

        public void RemoveCitizen(PCCitizen citizen)
        {
            if (Citizens.Remove(citizen))
            {
                RaiseIdleCitizenCountChanged();
            }
        }

        public void RaiseIdleCitizenCountChanged()
        {
            ClusterCrimeManager.RefreshCrime(true, false);
            EventIdleCitizenCountChanged?.Invoke();
        }

        public void PrepareTransferSimulation() => ClearTransferSimulation();

        public void ClearTransferSimulation()
        {
            TransferCache.Clear();
            IncomingTransfers.Clear();
        }

        /// <summary>
        /// Records one citizen of the tribe prepared to leave this district for the given one.
        /// </summary>
        public void CacheTransferData(PCCluster targetCluster, PCCitizenTribe tribe)
        {
            TransferCache[tribe] = Pending(TransferCache, tribe) + 1;
            var target = targetCluster ? targetCluster.ClusterCitizenManager : null;
            if (target)
            {
                target.IncomingTransfers[tribe] = Pending(target.IncomingTransfers, tribe) + 1;
            }
        }

        /// <summary>
        /// Moves the given number of citizens of each tribe to the other district, idle ones first;
        /// those who worked here leave their work.
        /// </summary>
        public void TransferCitizens(PCCluster targetCluster, List<Tuple<PCCitizenTribe, int>> citizensPerTribe)
        {
            var target = targetCluster ? targetCluster.ClusterCitizenManager : null;
            if (!target || target == this)
            {
                return;
            }
            foreach (var (tribe, count) in citizensPerTribe)
            {
                var moving = Citizens.Where(c => c.Tribe == tribe).OrderByDescending(c => c.IsIdle()).Take(count).ToList();
                foreach (var citizen in moving)
                {
                    if (citizen.Workplace)
                    {
                        citizen.Workplace.RemoveCitizen(citizen);
                    }
                    Citizens.Remove(citizen);
                    target.AddCitizen(citizen);
                }
            }
            ClearTransferSimulation();
            target.ClearTransferSimulation();
            RaiseIdleCitizenCountChanged();
        }

        private static int Pending(Dictionary<PCCitizenTribe, int> transfers, PCCitizenTribe tribe) =>
            transfers.TryGetValue(tribe, out int count) ? count : 0;
    }
}
