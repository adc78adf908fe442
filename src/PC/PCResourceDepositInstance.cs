using System;
using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// A deposit lying in the world on a structure: what it still holds of each resource,
    /// worked down by producers and growing back when its kind does; raises events when its
    /// amounts change and when it is gone.
    /// </summary>
    public class PCResourceDepositInstance : VMSerializableScriptableObject
    {
        /// <summary>
        /// The kind of the deposit and whether research still locks it.
        /// </summary>
        public class DepositKind
        {
            public PCResourceDepositAsset Asset;
            public Func<bool> LockCheck;

            public bool IsLocked() => LockCheck != null && LockCheck();
        }

        private PCStructureInstance StructureInstance;
        private ValueByResourceData FullAmounts;
        private float Regrowth;

        public DepositKind ResourceDeposit { get; private set; }
        public PCResourceSet ResourceDepositsCollection { get; private set; }

        public event Action<PCResourceDepositInstance> EventNonSerializedDepositRemoved;
        public event Action<PCResourceDepositInstance> EventNonSerializedDepositResourceValueChanged;

        public static PCResourceDepositInstance Create(PCResourceDepositAsset asset, PCResourceDepositManager manager, PCStructureInstance structure)
        {
            var deposit = CreateInstance<PCResourceDepositInstance>();
            deposit.name = asset.name;
            deposit.ResourceDeposit = new DepositKind { Asset = asset, LockCheck = () => manager.IsLocked(asset) };
            deposit.ResourceDepositsCollection = PCResourceSet.Create(manager.ResourceManager, asset.Data.Resources);
            deposit.FullAmounts = deposit.ResourceDepositsCollection.GetValueByResourceData();
            deposit.StructureInstance = structure;
            structure.SetResourceDepositInstance(deposit);
            return deposit;
        }

        public PCStructureInstance GetStructureInstance() => StructureInstance;

        public DepositKind GetResourceDeposit() => ResourceDeposit;

        public PCWorldObjectGridCoords GridCoords => StructureInstance.GridCoords;

        public bool IsReplenishable => ResourceDeposit.Asset.Data.RegenerationPerTick > 0f;

        public bool IsEmpty() => ResourceDepositsCollection.IsEmpty();

        public bool ContainsResource(PCResource resource) => ResourceDepositsCollection.ValueByResource.ContainsKey(resource);

        public bool CanCreateNewDepositGroup() => !IsEmpty() && !ResourceDeposit.IsLocked();

        /// <summary>
        /// What it holds of the resource; with ofFull, the amount it holds when full.
        /// </summary>
        public int GetResourceAmount(PCResource resource, bool ofFull = false)
        {
            var amounts = ofFull ? FullAmounts : ResourceDepositsCollection.ValueByResource;
            return amounts.TryGetValue(resource, out int amount) ? amount : 0;
        }

        /// <summary>
        /// What is left of all its resources, in percent of its full amounts.
        /// </summary>
        public int GetTotalResourcesPercent()
        {
            int full = FullAmounts.Values.Sum();
            return full == 0 ? 0 : Mathf.RoundToInt(100f * ResourceDepositsCollection.TotalAmount / full);
        }

        /// <summary>
        /// Takes up to the amount of the resource; returns what was taken.
        /// </summary>
        public int Extract(PCResource resource, int amount)
        {
            int left = GetResourceAmount(resource);
            int taken = Mathf.Min(left, amount);
            if (taken <= 0)
            {
                return 0;
            }
            ResourceDepositsCollection.SetResourceValue(resource, left - taken);
            EventNonSerializedDepositResourceValueChanged?.Invoke(this);
            if (IsEmpty() && !IsReplenishable)
            {
                Remove();
            }
            return taken;
        }

        /// <summary>
        /// A tick of growing back towards its full amounts.
        /// </summary>
        public void OnTick()
        {
            if (!IsReplenishable)
            {
                return;
            }
            Regrowth += ResourceDeposit.Asset.Data.RegenerationPerTick;
            if (Regrowth < 1f)
            {
                return;
            }
            bool changed = false;
            foreach (var pair in FullAmounts)
            {
                int current = GetResourceAmount(pair.Key);
                int grown = Mathf.Min(pair.Value, current + Mathf.FloorToInt(Regrowth * pair.Value));
                if (grown != current)
                {
                    ResourceDepositsCollection.SetResourceValue(pair.Key, grown);
                    changed = true;
                }
            }
            Regrowth = 0f;
            if (changed)
            {
                EventNonSerializedDepositResourceValueChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// The deposit is worked out: its listeners hear it is gone.
        /// </summary>
        public void Remove()
        {
            EventNonSerializedDepositRemoved?.Invoke(this);
            if (StructureInstance && StructureInstance.GetResourceDepositInstance() == this)
            {
                StructureInstance.SetResourceDepositInstance(null);
            }
        }

        /// <summary>
        /// The deposit structures the building can work, within its range of the coords: those
        /// holding one of its functions' resources (in the district, when one is given).
        /// </summary>
        public static IEnumerable<PCStructureInstance> GetDepositsInRange(PCBuilding building, PCBuildingManager buildingManager, PCResourceDepositManager depositManager,
            PCCluster cluster, PCWorldObjectGridCoords coords, ref PCBuildingRange.RangeData rangeData, bool onlyUnlockedFunctions)
        {
            int range = building.GetRangeByFunction(building.GetAnyFunctionWithRange());
            var inRange = GetDepositsInWorld(building, buildingManager, depositManager, cluster, onlyUnlockedFunctions)
                .Where(s => PCWorldObjectController.IsInRange(range, coords, s.GridCoords)).ToList();
            rangeData = new PCBuildingRange.RangeData(range, range);
            return inRange;
        }

        /// <summary>
        /// Every deposit structure in the world holding one of the building's functions' resources.
        /// </summary>
        public static IEnumerable<PCStructureInstance> GetDepositsInWorld(PCBuilding building, PCBuildingManager buildingManager, PCResourceDepositManager depositManager,
            PCCluster cluster, bool onlyUnlockedFunctions)
        {
            var functions = onlyUnlockedFunctions ? building.GetUnlockedFunctions : building.Functions;
            var resources = new HashSet<PCResource>(functions.SelectMany(f => f.GetProducts()));
            return depositManager.Deposits
                .Where(d => d && d.GetStructureInstance() && !d.GetStructureInstance().WasDisposed() && !d.IsEmpty())
                .Where(d => d.ResourceDepositsCollection.ValueByResource.Keys.Any(resources.Contains))
                .Where(d => cluster == null || (d.GetStructureInstance().CenterTile != null && d.GetStructureInstance().CenterTile.GetClusterOnTile() == cluster))
                .Select(d => d.GetStructureInstance());
        }
    }
}
