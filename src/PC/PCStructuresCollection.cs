/*
 * Holds the world's structures and lists of building instances sorted by role. AddBuildingInstance
 * and RemoveBuildingInstance fill and empty these lists together. Each building is sorted when
 * added: warehouses go to the storage list, scavenging buildings to the camps list, and its
 * expedition handler and pier modules to their own lists. Events report changes in the storage
 * count and camps and expedition handlers coming and going, while piers change silently. The first
 * storage added is kept as the encampment and passed on when it is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PC
{
    /// <summary>
    /// The structures standing in the world and, among them, the building instances of each
    /// kind the game looks up often (storages, scavenger camps, expedition handlers, piers,
    /// moving buildings); raises events as these lists change.
    /// </summary>
    public class PCStructuresCollection
    {
        public List<PCStructureInstance> Structures { get; } = new List<PCStructureInstance>();
        public List<PCBuildingInstance> BuildingInstances { get; } = new List<PCBuildingInstance>();
        public List<PCBuildingInstance> StorageBuildingInstances { get; } = new List<PCBuildingInstance>();
        public List<PCBuildingInstance> ScavengersCamps { get; } = new List<PCBuildingInstance>();
        public List<PCBuildingFunctionModuleExpeditionHandler> ExpeditionHandlersInstances { get; } = new List<PCBuildingFunctionModuleExpeditionHandler>();
        public List<PCBuildingFunctionModuleAbstract> Piers { get; } = new List<PCBuildingFunctionModuleAbstract>();
        public List<PCMovingBuildingInstance> MovingBuildings { get; } = new List<PCMovingBuildingInstance>();

        /// <summary>
        /// The settlement's first storage, where the game started.
        /// </summary>
        public PCBuildingInstance EncampmentInstance { get; private set; }

        public event Action<int> EventNonSerializedStorageInstancesCountChanged;
        public event Action<PCBuildingInstance> EventNonSerializedScavengerCampAdded;
        public event Action<PCBuildingInstance> EventNonSerializedScavengerCampRemoved;
        public event Action<PCBuildingFunctionModuleExpeditionHandler> EventNonSerializedExpeditionHandlerAdded;
        public event Action<PCBuildingFunctionModuleExpeditionHandler> EventNonSerializedExpeditionHandlerRemoved;

        /// <summary>
        /// Lets callers test the collection as a bool, as with Unity objects. It is true whenever
        /// the reference is not null.
        /// </summary>
        public static implicit operator bool(PCStructuresCollection collection) => collection != null;

        /// <summary>
        /// Skips structures already listed, so each appears at most once.
        /// </summary>
        public void AddStructure(PCStructureInstance structure)
        {
            if (!Structures.Contains(structure))
            {
                Structures.Add(structure);
            }
        }

        public void RemoveStructure(PCStructureInstance structure) => Structures.Remove(structure);

        public void AddBuildingInstance(PCBuildingInstance building)
        {
            // A building already present returns here, so no list gains a duplicate and no event
            // fires twice.
            if (BuildingInstances.Contains(building))
            {
                return;
            }
            BuildingInstances.Add(building);
            if (building.Building.IsWarehouse())
            {
                StorageBuildingInstances.Add(building);
                // Only the first storage added becomes the encampment. Later storages leave it
                // unchanged.
                if (!EncampmentInstance)
                {
                    EncampmentInstance = building;
                }
                // The event carries the new storage count, not the building.
                EventNonSerializedStorageInstancesCountChanged?.Invoke(StorageBuildingInstances.Count);
            }
            if (building.Building.ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.Scavenging))
            {
                ScavengersCamps.Add(building);
                EventNonSerializedScavengerCampAdded?.Invoke(building);
            }
            foreach (var handler in building.GetModules<PCBuildingFunctionModuleExpeditionHandler>())
            {
                ExpeditionHandlersInstances.Add(handler);
                EventNonSerializedExpeditionHandlerAdded?.Invoke(handler);
            }
            // Pier modules are added with no event raised.
            Piers.AddRange(building.GetModules<PCBuildingFunctionModulePierHandlerTransfer>());
        }

        public void RemoveBuildingInstance(PCBuildingInstance building)
        {
            // Unknown buildings are ignored, so the role lists are only touched for buildings that
            // were added.
            if (!BuildingInstances.Remove(building))
            {
                return;
            }
            if (StorageBuildingInstances.Remove(building))
            {
                if (EncampmentInstance == building)
                {
                    // The next storage in list order becomes the encampment, or null when no
                    // storage remains.
                    EncampmentInstance = StorageBuildingInstances.FirstOrDefault();
                }
                EventNonSerializedStorageInstancesCountChanged?.Invoke(StorageBuildingInstances.Count);
            }
            if (ScavengersCamps.Remove(building))
            {
                EventNonSerializedScavengerCampRemoved?.Invoke(building);
            }
            foreach (var handler in building.GetModules<PCBuildingFunctionModuleExpeditionHandler>())
            {
                ExpeditionHandlersInstances.Remove(handler);
                EventNonSerializedExpeditionHandlerRemoved?.Invoke(handler);
            }
            // Piers are matched by their root function's building. Piers with no root function are
            // kept.
            Piers.RemoveAll(p => p.RootFunction && p.RootFunction.BuildingInstance == building);
        }
    }
}
