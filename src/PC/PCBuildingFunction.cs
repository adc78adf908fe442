using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A function of a building archetype, made from one of its modes in data/: its type, the
    /// resources it produces or holds, its capacity, service, range and workers.
    /// </summary>
    public class PCBuildingFunction : ScriptableObject
    {
        public PCBuilding Building { get; private set; }
        public PCDataBuildingsModesTuple.ModeTuple Data { get; private set; }
        public PCBuildingModeInstance RelatedBuildingMode { get; private set; }
        public PCResourceSet Resources { get; private set; }
        public PCResourceSet Inputs { get; private set; }
        public PCBuildingService Service { get; private set; }

        public static PCBuildingFunction Create(PCBuilding building, PCDataBuildingsModesTuple.ModeTuple data, PCBuildingManager manager)
        {
            var function = CreateInstance<PCBuildingFunction>();
            function.name = data.ID;
            function.Building = building;
            function.Data = data;
            function.RelatedBuildingMode = PCBuildingModeInstance.Create(manager.ModesManager, data);
            function.Resources = PCResourceSet.Create(manager.ResourceManager, data.Resources);
            function.Inputs = PCResourceSet.Create(manager.ResourceManager, data.Inputs);
            function.Service = manager.ServiceAssetManager ? manager.ServiceAssetManager.GetServiceInstance(data.ServiceId) : null;
            function.ServiceNeeded = manager.ServiceAssetManager ? manager.ServiceAssetManager.GetServiceInstance(data.ServiceNeeded) : null;
            return function;
        }

        public PCDataBuildingsModesTuple.EFunctionType Type => Data.Type;

        public int Capacity => Data.Capacity;

        public string ServiceId => Data.ServiceId;

        public int DefaultRange => Data.Range;

        public List<PCDataBuildingsModesTuple.NeedFulfillmentTuple> NeedFulfillment => Data.NeedFulfillment;

        public PCBuildingService GetService() => Service;

        /// <summary>
        /// The service the function needs to work (electricity for a machine...).
        /// </summary>
        public string ServiceNeededId => Data.ServiceNeeded;

        public PCBuildingService ServiceNeeded { get; private set; }

        public int GetWorkforceSlots() => Data.WorkforceSlots;

        public int GetProductionPoints() => Mathf.Max(1, Data.ProductionPoints);

        /// <summary>
        /// How many production cycles a milestone gives with every workforce slot filled.
        /// </summary>
        public float GetCyclesPerMilestone(PCDefaults defaults)
        {
            int pointsPerTick = defaults.ProductivityPerCitizen * Mathf.Max(1, GetWorkforceSlots());
            return (float)defaults.BaseTicksPerMilestone * pointsPerTick / GetProductionPoints();
        }

        /// <summary>
        /// The amount a milestone gives of a resource made by the given amount a cycle; with the
        /// building's modifiers, its extra production points count too.
        /// </summary>
        public int CountSumOfResourcesPerMilestone(bool withModifiers, int amountPerCycle)
        {
            var defaults = Building.Manager.Defaults;
            float cycles = GetCyclesPerMilestone(defaults);
            if (withModifiers && Building.BuildingTraitsManager)
            {
                cycles *= 1f + Building.BuildingTraitsManager.GetIntModifier(PC.Building.EBuildingModifiers.ProductionPoints) / 100f;
            }
            return Mathf.RoundToInt(cycles * amountPerCycle);
        }

        public bool HasRange => DefaultRange > 0;

        public IEnumerable<PCResource> GetProducts() => Resources.ValueByResource.Keys;
    }
}
