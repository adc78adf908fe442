using System;
using System.Collections.Generic;
using System.Linq;

namespace PC.Citizens
{
    /// <summary>
    /// A tribe's leader and the candidates it can change to; the traits of the leader in office
    /// are in force.
    /// </summary>
    public class PCCitizenTribeLeaderManager
    {
        private readonly PCCitizenManager CitizenManager;
        private readonly List<PCCitizenLeader> Leaders;

        public PCCitizenLeader TribeLeader { get; private set; }

        public event Action<PCCitizenLeader> EventTribeLeaderChanged;

        public PCCitizenTribeLeaderManager(PCCitizenTribe tribe, PCCitizenManager citizenManager)
        {
            CitizenManager = citizenManager;
            Leaders = tribe.Asset.Leaders.Where(l => l)
                .Select(l => PCCitizenLeader.CreateForTribe(l, tribe, citizenManager.TraitsManager, citizenManager.FindTribe)).ToList();
            TribeLeader = Leaders.FirstOrDefault();
        }

        /// <summary>
        /// The tribe's candidates, with or without the leader in office.
        /// </summary>
        public List<PCCitizenLeader> GetLeadersPool(bool includeCurrentLeader) =>
            Leaders.Where(l => includeCurrentLeader || l != TribeLeader).ToList();

        /// <summary>
        /// Puts the candidate in office; false when it is no candidate of the tribe or already leads it.
        /// </summary>
        public bool TryChangeTribeLeader(PCCitizenLeader leader)
        {
            if (!leader || leader == TribeLeader || !Leaders.Contains(leader))
            {
                return false;
            }
            CitizenManager.SetLeaderTraitsActive(TribeLeader, false);
            TribeLeader = leader;
            CitizenManager.SetLeaderTraitsActive(TribeLeader, true);
            EventTribeLeaderChanged?.Invoke(TribeLeader);
            return true;
        }
    }
}
