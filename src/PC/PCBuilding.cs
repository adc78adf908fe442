/*
 * A building archetype over its asset data. It serves the data, size, prefabs, costs and functions
 * the rest of the game reads, and tracks the instances built from it. Initialize must run first in
 * each game: it binds the manager that the cost, service, level and lock methods go through, makes
 * one function per mode and records the current perk lock. RefreshPerkLock compares the lock with
 * that recorded state and calls the one-time unlock listeners when it changes from locked to
 * unlocked. For the details panel it gives itself as the building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Building;
using PC.Citizens;
using PC.Hyperlinks;
using PC.Logistics;
using PC.TechTree;
using PC.TerrainGrid;
using PC.WorldView;
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// A building archetype, read from data/ (its data in its asset): what the player can build,
    /// its size, look, costs, functions and next levels, whether a perk still locks it, and the
    /// instances of it standing in the world.
    /// </summary>
    public class PCBuilding : VMSerializableScriptableObject, IBuildableArchetype, IVisibleArchetype, IStructureDetailsProvider, IPerkLock
    {
        public PCBuildingAsset Asset;

        public PCBuildingManager Manager { get; private set; }
        public List<PCBuildingFunction> Functions { get; } = new List<PCBuildingFunction>();
        public List<PCBuildingInstance> BuildingInstances { get; } = new List<PCBuildingInstance>();
        public PCBuildingTraitsManager BuildingTraitsManager { get; private set; }

        private PCTilesDefinitionsGroupInstance TilesGroup;
        private readonly List<Action<IPerkLock>> UnlockListeners = new List<Action<IPerkLock>>();
        private bool WasPerkLocked;

        /// <summary>
        /// Makes the functions of its modes, for a new game of the given manager.
        /// </summary>
        public void Initialize(PCBuildingManager manager)
        {
            Manager = manager;
            Functions.Clear();
            BuildingInstances.Clear();
            // Listeners from an earlier game are dropped along with its functions and instances.
            UnlockListeners.Clear();
            // A fresh traits manager means range modifiers from an earlier game no longer apply.
            BuildingTraitsManager = CreateInstance<PCBuildingTraitsManager>();
            foreach (var mode in Asset.Data.Modes)
            {
                Functions.Add(PCBuildingFunction.Create(this, mode, manager));
            }
            // Records the starting lock as the baseline. Without it the flag would start false,
            // and a building locked at start would never fire its unlock listeners.
            WasPerkLocked = IsPerkLocked();
        }

        #region Data

        public string GetAssetID() => Asset.Data.ID;

        public string GetId() => GetAssetID();

        public string GetName() => Asset.Data.Name;

        /// <summary>
        /// Falls back to the plain name when the key is null or empty; the description key below
        /// does the same.
        /// </summary>
        public string GetNameKey() => string.IsNullOrEmpty(Asset.Data.NameKey) ? Asset.Data.Name : Asset.Data.NameKey;

        public string GetDescription() => Asset.Data.Description;

        public string GetDescriptionKey() => string.IsNullOrEmpty(Asset.Data.DescriptionKey) ? Asset.Data.Description : Asset.Data.DescriptionKey;

        public Sprite GetIcon() => Asset.Icon;

        public PCBuildingUiCategoryAsset Category => Asset.Category;

        public PCBuildingUiCategoryAsset GetBuildingCategory() => Category;

        public bool IsMovable => Asset.Data.IsMovable;

        public bool IsDerelict => Asset.Data.IsDerelict;

        public bool RequireResourceDeposit => Asset.Data.RequireResourceDeposit;

        /// <summary>
        /// Whether it is a deposit lying in the world (a scrap pile, a forest) rather than a building.
        /// </summary>
        public bool ResourceDeposit => Asset.Data.IsResourceDeposit;

        public bool IsAutoCollectableDepositBuilding => Asset.Data.IsAutoCollectableDeposit;

        /// <summary>
        /// The needs status view that shows it (homes, workplaces...).
        /// </summary>
        public string NeedsFilterType => Asset.Data.NeedsFilterType;

        public bool IsHighNeedsCategory() => Asset.Data.IsHighNeedsCategory;

        public bool IsConstructable() => Asset.Data.Constructable;

        public string GetBlueprintSoundName() => Asset.BlueprintSoundName;

        public KeyValuePair<PCHyperlinkAsset, string> GetHyperlinkData() => new KeyValuePair<PCHyperlinkAsset, string>(Asset.Hyperlink, GetAssetID());

        #endregion

        #region Size and look

        public int GetWidth() => Asset.Data.Width;

        public int GetLength() => Asset.Data.Length;

        public Vector2Int GetSize() => new Vector2Int(GetWidth(), GetLength());

        public GameObject GetPrefab() => Asset.Prefab;

        /// <summary>
        /// The main prefab comes first, followed by the non-null variants; with no main prefab only
        /// the variants are left.
        /// </summary>
        public List<GameObject> GetAllAvailablePrefabs()
        {
            var prefabs = new List<GameObject>();
            if (Asset.Prefab)
            {
                prefabs.Add(Asset.Prefab);
            }
            prefabs.AddRange(Asset.PrefabVariants.Where(p => p));
            return prefabs;
        }

        public GameObject GetRandomPrefabVariant()
        {
            var prefabs = GetAllAvailablePrefabs();
            // Unity's integer Random.Range excludes its upper bound, so the index stays in
            // 0..Count-1; with no prefabs the result is null.
            return prefabs.Count > 0 ? prefabs[UnityEngine.Random.Range(0, prefabs.Count)] : null;
        }

        public GameObject GetPrefabVariantByName(string variantName) => GetAllAvailablePrefabs().FirstOrDefault(p => p.name == variantName);

        /// <summary>
        /// Unity's object-to-bool conversion makes this true only when a prefab with that name was
        /// found.
        /// </summary>
        public bool IsPrefabWithGivenNameAvailableForThisBuilding(string prefabName) => GetPrefabVariantByName(prefabName);

        /// <summary>
        /// Whether its prefab is modelled at the old world scale and needs the world rescaler.
        /// </summary>
        public bool PrefabUseLegacyWorldScale() => Asset.PrefabUseLegacyWorldScale;

        public Color GetPrimitiveColor() => Asset.Data.PrimitiveColor;

        /// <summary>
        /// Built on the first call from the non-null tiles and then kept. Initialize does not reset
        /// it, so later changes to BuildableTiles are not picked up.
        /// </summary>
        public PCTilesDefinitionsGroupInstance GetFirstTilesGroup() => TilesGroup ??= new PCTilesDefinitionsGroupInstance(Asset.BuildableTiles.Where(t => t));

        public bool HaveTilesGroups() => Asset.BuildableTiles.Count > 0;

        public bool IsSingleTilesGroups() => true;

        /// <summary>
        /// A bitwise flag test: true if any tile's type includes the Water flag, even alongside
        /// other flags.
        /// </summary>
        public bool IsOnWaterSurface() => Asset.BuildableTiles.Any(t => t && (t.Data.Type & PCDataTilesTuple.EType.Water) != 0);

        public EVisibleObjectType GetVisibleObjectType() => EVisibleObjectType.Structure;

        /// <summary>
        /// Keyed on RequireResourceDeposit, not on ResourceDeposit.
        /// </summary>
        public EStructureType GetStructureType() => RequireResourceDeposit ? EStructureType.Deposit : EStructureType.Building;

        #endregion

        #region Costs

        /// <summary>
        /// Makes a new set on each call, through the manager that Initialize set.
        /// </summary>
        public PCResourceSet GetConstructionMaterials() => PCResourceSet.Create(Manager.ResourceManager, Asset.Data.ConstructionMaterials);

        public PCResourceSet GetDefaultDeconstructionProducts() => PCResourceSet.Create(Manager.ResourceManager, Asset.Data.DeconstructionProducts);

        /// <summary>
        /// What upgrading to this building gives back: the deconstruction products of the level before.
        /// </summary>
        public PCResourceSet GetUpgradeProducts() => GetDefaultDeconstructionProducts();

        /// <summary>
        /// What building this level over the level before costs.
        /// </summary>
        public IEnumerable<KeyValuePair<PCResource, int>> GetValuesByResourcesNeedForUpgrade() => GetConstructionMaterials().ValueByResource;

        public int GetConstructingProductionPoints() => Asset.Data.ConstructingProductionPoints;

        /// <summary>
        /// Packing reuses the deconstructing points, and unpacking below reuses the constructing
        /// points.
        /// </summary>
        public int GetPackingProductionPoints() => Asset.Data.DeconstructingProductionPoints;

        public int GetUnpackingProductionPoints() => Asset.Data.ConstructingProductionPoints;

        public int GetDeconstructingProductionPoints() => Asset.Data.DeconstructingProductionPoints;

        public int GetConstructingWorkforceSlots() => Asset.Data.ConstructingWorkforceSlots;

        /// <summary>
        /// Always a new, empty dictionary.
        /// </summary>
        public Dictionary<PCCitizenSkill, int> GetConstructionSlotsBySkills() => new Dictionary<PCCitizenSkill, int>();

        #endregion

        #region Functions

        /// <summary>
        /// The function of the first mode in asset order, or null when there are no modes.
        /// </summary>
        public PCBuildingFunction GetFunction() => Functions.FirstOrDefault();

        public IEnumerable<PCBuildingFunction> GetUnlockedFunctions => Functions.Where(f => !f.RelatedBuildingMode.IsLocked());

        public bool ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType type) => Functions.Any(f => f.Type == type);

        public PCBuildingFunction GetFunctionByType(PCDataBuildingsModesTuple.EFunctionType type) => Functions.FirstOrDefault(f => f.Type == type);

        /// <summary>
        /// A null or empty serviceId matches no function, even one whose own service id is empty.
        /// </summary>
        public PCBuildingFunction GetFunctionByService(string serviceId) => Functions.FirstOrDefault(f => f.ServiceId == serviceId && !string.IsNullOrEmpty(serviceId));

        public bool ContainsFunctionWithService(PCBuildingService service) => service && Functions.Any(f => f.Service == service);

        /// <summary>
        /// With onlyWithService set, the function must also have a service.
        /// </summary>
        public PCBuildingFunction GetAnyFunctionWithRange(bool onlyWithService = false) => Functions.FirstOrDefault(f => f.HasRange && (!onlyWithService || f.Service));

        /// <summary>
        /// The default range plus the Range trait modifier: a default of 3 with a +2 modifier gives
        /// 5. A null function gives 0.
        /// </summary>
        public int GetRangeByFunction(PCBuildingFunction function) =>
            function ? function.DefaultRange + BuildingTraitsManager.GetIntModifier(EBuildingModifiers.Range) : 0;

        public string GetServiceNeededID() => Asset.Data.ServiceNeeded;

        /// <summary>
        /// Null when the manager has no service asset manager.
        /// </summary>
        public PCBuildingService GetServiceNeeded() => Manager.ServiceAssetManager ? Manager.ServiceAssetManager.GetServiceInstance(GetServiceNeededID()) : null;

        public bool IsShackOrShelter() => ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.Shelter) || ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.Shack);

        public bool IsWarehouse() => ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.Warehouse);

        public bool IsWarehouseOrScavengerCamp() => IsWarehouse() || ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.Scavenging);

        /// <summary>
        /// Whether placing it founds a district: storages do.
        /// </summary>
        public bool CanCreateCluster() => IsWarehouse();

        /// <summary>
        /// What its first function makes a milestone, all products together.
        /// </summary>
        public int GetBaseResourceQuantityProducedByBuilding()
        {
            // A resource production function is preferred over a plain production function.
            var function = GetFunctionByType(PCDataBuildingsModesTuple.EFunctionType.ResourceProduction) ?? GetFunctionByType(PCDataBuildingsModesTuple.EFunctionType.Production);
            // Adds up, over each resource of the function, the amount
            // CountSumOfResourcesPerMilestone gives for that resource's value; with neither
            // function the result is 0.
            return function ? function.Resources.ValueByResource.Sum(p => function.CountSumOfResourcesPerMilestone(false, p.Value)) : 0;
        }

        #endregion

        #region Levels and locks

        public IEnumerable<PCBuilding> GetUnlockedNextLevelBuildings()
        {
            foreach (var id in Asset.Data.NextLevelBuildings)
            {
                // A lazy iterator: ids not found and buildings still perk-locked are skipped only
                // when the sequence is enumerated.
                if (Manager.TryGetBuilding(id, out var next) && !next.IsPerkLocked())
                {
                    yield return next;
                }
            }
        }

        /// <summary>
        /// The instances of this building and of its other levels.
        /// </summary>
        public List<PCBuildingInstance> AllLevelsBuildingInstances =>
            Manager.GetAllBuildings().Values.Where(b => b == this || b.Asset.Data.NextLevelBuildings.Contains(GetAssetID()) || Asset.Data.NextLevelBuildings.Contains(b.GetAssetID()))
                .SelectMany(b => b.BuildingInstances).ToList();

        /// <summary>
        /// Treated as unlocked when there is no locking perk or no tech tree manager.
        /// </summary>
        public bool IsPerkLocked() => !string.IsNullOrEmpty(Asset.Data.LockingPerk) && Manager.TechTreeManager && !Manager.TechTreeManager.IsPerkUnlocked(Asset.Data.LockingPerk);

        public bool CanBuildNow() => IsConstructable() && !IsPerkLocked();

        /// <summary>
        /// Calls back once when its perk is researched.
        /// </summary>
        public void NotifyOnUnlock(Action<IPerkLock> onUnlock)
        {
            // Null delegates and delegates already registered are ignored.
            if (onUnlock != null && !UnlockListeners.Contains(onUnlock))
            {
                UnlockListeners.Add(onUnlock);
            }
        }

        /// <summary>
        /// Tells the listeners when a researched perk has unlocked it.
        /// </summary>
        public void RefreshPerkLock()
        {
            bool locked = IsPerkLocked();
            if (WasPerkLocked && !locked)
            {
                // Copies and clears the list before calling, so each listener runs once per
                // unlock, and a listener that registers again waits for the next unlock.
                var listeners = UnlockListeners.ToList();
                UnlockListeners.Clear();
                listeners.ForEach(l => l(this));
            }
            // The state is stored either way, so a later lock followed by an unlock fires again
            // for any listeners registered since.
            WasPerkLocked = locked;
        }

        #endregion

        #region Details provider

        public PCBuilding ProvideBuilding => this;

        public PCBuildingInstance ProvideBuildingInstance => null;

        public PCStructureInstance ProvideStructureInstance => null;

        public PCLogisticRoad ProvideRoad => null;

        #endregion
    }
}
