using System;
using System.Collections.Generic;
using PC.TechTree;
using UnityEngine;
using Zenject;

namespace PC.Buildings
{
    /// <summary>
    /// The modes of the buildings: which are locked by perks not researched yet, and which one
    /// each building instance runs; raises an event when a building's mode changes.
    /// </summary>
    public class PCBuildingModesManager : ScriptableObject
    {
        [Inject] private PCTechTreeManager TechTreeManager;

        private readonly Dictionary<PCBuildingInstance, PCBuildingModeInstance> ActiveModes = new Dictionary<PCBuildingInstance, PCBuildingModeInstance>();

        public event Action<PCBuildingModeInstance, PCBuildingInstance> EventModeActivityChangedInBuilding;

        /// <summary>
        /// The manager keeps its state itself.
        /// </summary>
        public PCBuildingModesManager GetState() => this;

        public bool IsModeLocked(PCBuildingModeInstance mode) =>
            !string.IsNullOrEmpty(mode.Data.LockingPerk) && TechTreeManager && !TechTreeManager.IsPerkUnlocked(mode.Data.LockingPerk);

        public PCBuildingModeInstance GetActiveMode(PCBuildingInstance building) => ActiveModes.TryGetValue(building, out var mode) ? mode : null;

        public void SetActiveMode(PCBuildingInstance building, PCBuildingModeInstance mode)
        {
            if (GetActiveMode(building) == mode)
            {
                return;
            }
            ActiveModes[building] = mode;
            EventModeActivityChangedInBuilding?.Invoke(mode, building);
        }

        public void RemoveBuilding(PCBuildingInstance building) => ActiveModes.Remove(building);
    }
}
