using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The data of a building: its id, names, size, look, costs, the levels it upgrades to, the
/// flags of its kind, and its modes, each a function (production, shelter, storage, service...)
/// with its resources, capacity, range and workers.
/// </summary>
[Serializable]
public class PCDataBuildingsModesTuple
{
    public enum EFunctionType
    {
        None,
        Production,
        ResourceProduction,
        Extractor,
        WaterPump,
        ResourceCollect,
        Scavenging,
        ScavengeResourceTable,
        Shelter,
        Shack,
        Service,
        Warehouse,
        hasStorage,
        Decorative,
        Package,
        EletricalGenerator,
        ProducingElectricity,
        ProductivityLocation,
        HouseHandler,
        DisposalSiteHandler,
        FarheapBurialSiteHandler,
        FarheapDumpsiteHandler,
        Immigration,
        Expedition,
        Transmission
    }

    /// <summary>
    /// A need activity the building fulfils (Item1, its id) and by how much (Item2).
    /// </summary>
    [Serializable]
    public class NeedFulfillmentTuple
    {
        public string Item1;
        public float Item2;
    }

    /// <summary>
    /// One mode of the building: its function and what the function works with.
    /// </summary>
    [Serializable]
    public class ModeTuple
    {
        public string ID;
        public EFunctionType Type;

        /// <summary>
        /// The resources the function works with by id: its products, a storage's goods, a
        /// shelter's upkeep...
        /// </summary>
        public Dictionary<string, int> Resources = new Dictionary<string, int>();

        /// <summary>
        /// The resources one production cycle uses.
        /// </summary>
        public Dictionary<string, int> Inputs = new Dictionary<string, int>();

        public int Capacity;
        public string ServiceId;
        public string ServiceNeeded;
        public int Range;
        public int ProductionPoints;
        public int WorkforceSlots;
        public string LockingPerk;
        public List<NeedFulfillmentTuple> NeedFulfillment = new List<NeedFulfillmentTuple>();
    }

    public string ID;
    public string Name;
    public string NameKey;
    public string Description;
    public string DescriptionKey;
    public string CategoryID;
    public int Width = 1;
    public int Length = 1;
    public Color PrimitiveColor = Color.white;
    public Dictionary<string, int> ConstructionMaterials = new Dictionary<string, int>();
    public Dictionary<string, int> DeconstructionProducts = new Dictionary<string, int>();
    public int ConstructingProductionPoints = 100;
    public int DeconstructingProductionPoints = 50;
    public int ConstructingWorkforceSlots = 2;
    public List<string> NextLevelBuildings = new List<string>();
    public string ServiceNeeded;
    public string LockingPerk;
    public bool Constructable = true;
    public bool IsMovable;
    public bool IsWall;
    public bool IsDerelict;
    public bool IsHealthCare;
    public bool RequireResourceDeposit;
    public bool IsResourceDeposit;
    /// <summary>
    /// A deposit whose resources are taken without a building placed over it.
    /// </summary>
    public bool IsAutoCollectableDeposit;
    public bool IsHighNeedsCategory;
    public string NeedsFilterType;
    public bool HiddenInFog;
    public bool VisibilityLock;
    public bool UseGroupForDepositProduction;
    public bool AllowsExtendedShifts;
    public List<ModeTuple> Modes = new List<ModeTuple>();
}
