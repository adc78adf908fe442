/*
 * Builds a standing building from its archetype and holds its parts. Create makes the functions,
 * usage slots, heaps and logistic priority, and a derelict controller for derelict archetypes; it
 * then activates one function and adds the instance to the archetype's list. Only the active
 * function ticks, and ActivateFunction keeps at most one function running. Workforces, modules and
 * citizens are collected across all functions, not just the active one. Interactability depends on
 * the structure still holding this instance as its content, which is false while a construction or
 * demolition command stands in its place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Logistics;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A building standing in the world: its archetype, its functions (one active), their
    /// workforces, residents and usage slots, its district, its heaps and its derelict modules;
    /// raises events as these change. Upgrades and demolitions start from here.
    /// </summary>
    public class PCBuildingInstance : PCStructureContent, IStructureDetailsProvider, IPCMovableBuilding, IWorkforceProvider, IPCUsageSlotsProvider, IBuildableInstance,
        IPCLogisticPriorityProvider
    {
        /// <summary>
        /// Sized in Create by the capacity of the first Service or ProductivityLocation function,
        /// or 0 when there is none.
        /// </summary>
        private PCStructureContentUsageSlots UsageSlots;
        /// <summary>
        /// Both flags hold what the last change call passed in and are reported back through the
        /// matching events.
        /// </summary>
        private bool CollectionAreaManaging;
        private bool ResourceGatheringWorkforce;
        private readonly List<PCDepositGroup> DepositGroups = new List<PCDepositGroup>();

        public PCBuilding Building { get; private set; }
        public List<PCBuildingFunctionAbstract> Functions { get; } = new List<PCBuildingFunctionAbstract>();
        public PCBuildingFunctionAbstract ActiveFunction { get; private set; }
        public PCBuildingClusterInfo ClusterInfo { get; private set; }
        public PCBuildingDerelictModulesController DerelictModulesController { get; private set; }
        public PCResourceHeapManager HeapManager { get; private set; }

        /// <summary>
        /// The priority the player gives its requests; the buildings of its kind form its group.
        /// </summary>
        public PCLogisticPriority LogisticPriority { get; private set; }

        /// <summary>
        /// The share of the construction at which each part of its model is complete; none for a
        /// model of one part.
        /// </summary>
        public float[] ConstructionPercentLimits => Building.Asset.ConstructionPercentLimits?.Length > 0 ? Building.Asset.ConstructionPercentLimits : null;

        /// <summary>
        /// Whether its functions are being made (views wait until they are).
        /// </summary>
        public bool InitializingFunctions { get; private set; }

        public event Action EventFunctionActivated;
        public event Action<PCDepositGroup> EventNonSerializedAddedToDepositGroup;
        public event Action<PCDepositGroup> EventNonSerializedRemovedFromDepositGroup;
        public event Action<bool, bool, bool> EventNonSerializedCollectionAreaManagingChanged;
        public event Action<bool> EventNonSerializedHighlightChanged;
        public event Action<bool, bool> EventNonSerializedResourceGatheringWorkforceChanged;
        public event Action<string, bool> ServiceProvidedEvent;
        public event Action<int> UsageSlotsChanged;

        public static PCBuildingInstance Create(PCBuilding building)
        {
            var instance = CreateInstance<PCBuildingInstance>();
            instance.name = building.name;
            instance.Building = building;
            instance.SetBuildableArchetype(building);
            instance.ClusterInfo = CreateInstance<PCBuildingClusterInfo>();
            // Raised around the function loop so that views asked during creation know the
            // functions are not all there yet.
            instance.InitializingFunctions = true;
            foreach (var function in building.Functions)
            {
                instance.Functions.Add(PCBuildingFunctionAbstract.Create(instance, function));
            }
            instance.InitializingFunctions = false;
            var usage = building.Functions.FirstOrDefault(f => f.Type == PCDataBuildingsModesTuple.EFunctionType.Service || f.Type == PCDataBuildingsModesTuple.EFunctionType.ProductivityLocation);
            instance.UsageSlots = PCStructureContentUsageSlots.Create(instance, usage ? usage.Capacity : 0);
            var firstFunction = building.GetFunction();
            // Without a first function the heap manager gets null resources, and each heap gets
            // the defaults' capacity.
            instance.HeapManager = PCResourceHeapManager.Create(firstFunction ? firstFunction.Resources : null, building.Manager.Defaults.HeapCapacity);
            var logistics = building.Manager.LogisticManager;
            // Falls back to priority 1 of at most 3 when the manager has no logistic manager.
            instance.LogisticPriority = PCLogisticPriority.Create(building, logistics ? logistics.DefaultPriority : 1, logistics ? logistics.MaxPriority : 3);
            if (building.IsDerelict)
            {
                instance.DerelictModulesController = PCBuildingDerelictModulesController.Create(instance);
            }
            // Done last, once slots, heaps and priority exist. It prefers the first function whose
            // related mode is not locked, otherwise the first function. With no functions it
            // passes null, which equals the unset ActiveFunction, so nothing happens and no event
            // is raised.
            instance.ActivateFunction(instance.Functions.FirstOrDefault(f => !f.Function.RelatedBuildingMode.IsLocked()) ?? instance.Functions.FirstOrDefault());
            building.BuildingInstances.Add(instance);
            return instance;
        }

        #region Functions

        /// <summary>
        /// Makes the function the active one; the others stop.
        /// </summary>
        public void ActivateFunction(PCBuildingFunctionAbstract function)
        {
            // Activating the function that is already active does nothing and raises no event.
            if (ActiveFunction == function)
            {
                return;
            }
            // The old function is stopped before the new one starts, so two are never active at
            // once.
            if (ActiveFunction)
            {
                ActiveFunction.SetActive(false);
            }
            ActiveFunction = function;
            if (function)
            {
                function.SetActive(true);
                // The modes manager is optional; without it only the function's own state changes.
                if (Building.Manager.ModesManager)
                {
                    Building.Manager.ModesManager.SetActiveMode(this, function.Function.RelatedBuildingMode);
                }
            }
            // Also raised when null is passed, which leaves the building with no active function.
            EventFunctionActivated?.Invoke();
        }

        public T GetFunctionInstanceByType<T>() where T : class => Functions.OfType<T>().FirstOrDefault();

        public IEnumerable<T> GetModules<T>() where T : PCBuildingFunctionModuleAbstract => Functions.SelectMany(f => f.Modules).OfType<T>();

        /// <summary>
        /// Collects every function's workforces into a new list on each call.
        /// </summary>
        public IReadOnlyList<PCCitizenWorkforce> GetWorkforces() => Functions.SelectMany(f => f.Workforces).ToList();

        /// <summary>
        /// The first workforce of the active function only, or null when nothing is active or it
        /// has no workforces.
        /// </summary>
        public PCCitizenWorkforce GetPrimaryWorkforce() => ActiveFunction ? ActiveFunction.Workforces.FirstOrDefault() : null;

        public int GetWorkforceSlots() => GetWorkforces().Sum(w => w.GetWorkforceSlots());

        public int GetRangeByFunction(PCBuildingFunction function) => Building.GetRangeByFunction(function);

        /// <summary>
        /// The range its service reaches now: all of it while its workers work, none otherwise.
        /// </summary>
        public int GetServiceActiveRangeValue(string serviceId)
        {
            // An empty or null id means the active function. Otherwise the function is the
            // archetype's one for that service. The working check always uses the active
            // function's primary workforce, even when the id picks another function. Example: a
            // primary workforce with 0 working citizens gives range 0; no workforce at all gives
            // the full range.
            var function = string.IsNullOrEmpty(serviceId) ? (ActiveFunction ? ActiveFunction.Function : null) : Building.GetFunctionByService(serviceId);
            var workforce = GetPrimaryWorkforce();
            return function && (!workforce || workforce.GetWorkingWorkforceCount() > 0) ? GetRangeByFunction(function) : 0;
        }

        /// <summary>
        /// The range of the building's function with the service, as the range system worked it out.
        /// </summary>
        public PCBuildingRange GetServiceRange(PCBuildingService service) =>
            Functions.Where(f => service && f.Function.Service == service).OfType<IRangeClient>().Select(r => r.GetBuildingRange()).FirstOrDefault(r => r);

        public bool IsWarehouseOrEncampmentBuilding() => Building.IsWarehouse() || Building.Manager.GetState().CreatedStructures.EncampmentInstance == this;

        public bool IsHealthCareBuilding() => Building.Asset.Data.IsHealthCare;

        public void ProvideService(string serviceId, bool provided) => ServiceProvidedEvent?.Invoke(serviceId, provided);

        /// <summary>
        /// Only the active function ticks; the other functions stay still.
        /// </summary>
        public void OnTick()
        {
            if (ActiveFunction)
            {
                ActiveFunction.OnTick();
            }
        }

        #endregion

        #region Citizens

        public PCStructureContentUsageSlots GetUsageSlots() => UsageSlots;

        /// <summary>
        /// Passes the current slot count to listeners.
        /// </summary>
        public void RaiseUsageSlotsChanged() => UsageSlotsChanged?.Invoke(UsageSlots.SlotsCount);

        /// <summary>
        /// Its residents and workers.
        /// </summary>
        public IEnumerable<PCCitizen> GetCitizensInside() =>
            GetModules<PCBuildingFunctionModuleCitizensHolder>().SelectMany(h => h.AccommodatedCitizens)
                .Concat(GetWorkforces().SelectMany(w => w.WorkingCitizens)).Distinct();

        /// <summary>
        /// A null or empty tribe list means every tribe. Dead citizens are left out. Each status
        /// instance is counted once per citizen holding it, so two citizens sharing one instance
        /// give it 2.
        /// </summary>
        public Dictionary<PCCitizenStatusInstance, int> GetCurrentStatusCountPerInstance(IReadOnlyList<PCCitizenTribe> tribes) =>
            GetCitizensInside().Where(c => c.IsAlive() && (tribes == null || tribes.Count == 0 || tribes.Contains(c.Tribe)))
                .SelectMany(c => c.StatusManager.Statuses).GroupBy(s => s).ToDictionary(g => g.Key, g => g.Count());

        /// <summary>
        /// Sums each category's inner counts into one number, taking only citizens inside.
        /// </summary>
        public IReadOnlyDictionary<PCCitizenStatusCategoryAsset, int> GetCurrentStatusDataCountsByCategory(IReadOnlyList<PCCitizenTribe> tribes) =>
            GetStructureInstance().GetCurrentStatusDataCountsByCategoryOnlyInside(tribes).ToDictionary(kv => kv.Key, kv => kv.Value.Values.Sum());

        #endregion

        #region Place

        public PCStructureInstance ProvideStructureInstance => GetStructureInstance();

        /// <summary>
        /// Vector3.zero when no structure holds it.
        /// </summary>
        public Vector3 VisualPosition => GetStructureInstance() ? GetStructureInstance().VisualPosition : Vector3.zero;

        /// <summary>
        /// Uses the structure's slot size while placed, otherwise the archetype's size.
        /// </summary>
        public Vector2Int GetSize() => GetStructureInstance() ? GetStructureInstance().SlotsSize : Building.GetSize();

        /// <summary>
        /// True while a structure exists whose content is something else, such as a construction
        /// command standing on it.
        /// </summary>
        public bool IsDuringConstruction => GetStructureInstance() && GetStructureInstance().GetStructureContent() != this;

        /// <summary>
        /// Whether the player can act on it now: it stands built and is not being taken down.
        /// </summary>
        public bool IsStructureInteractable => GetStructureInstance() && !GetStructureInstance().WasDisposed() && GetStructureInstance().GetStructureContent() == this;

        /// <summary>
        /// Derelict buildings never join a cluster, nor do buildings not yet standing or being
        /// taken down.
        /// </summary>
        public bool CanJoinCluster() => !Building.IsDerelict && IsStructureInteractable;

        public void SetCluster(PCCluster cluster) => ClusterInfo.SetCluster(cluster);

        public string GetCachedLocalizedName() => Building.GetNameKey().GetTranslationFromId();

        public bool IsInRangeOfStorageBuilding(PCBuildingInstance storage)
        {
            // False unless both this building and the storage have a structure.
            if (!storage || !storage.GetStructureInstance() || !GetStructureInstance())
            {
                return false;
            }
            // Both storages and ordinary buildings use the same warehouse range from the defaults,
            // measured between grid coordinates.
            int range = Building.Manager.Defaults.Data.WarehouseRange;
            return PCWorldObjectController.IsInRange(range, storage.GetStructureInstance().GridCoords, GetStructureInstance().GridCoords);
        }

        public bool IsInRangeOfAnyStorageBuilding() =>
            Building.Manager.GetState().CreatedStructures.StorageBuildingInstances.Any(s => s != this && IsInRangeOfStorageBuilding(s)) || Building.IsWarehouse();

        #endregion

        #region Upgrade and demolition

        public PCResourceSet GetDeconstructionProducts() => Building.GetDefaultDeconstructionProducts();

        public PCResourceSet GetUpgradeProducts() => Building.GetUpgradeProducts();

        /// <summary>
        /// Needs an interactable structure and at least one unlocked next-level archetype.
        /// </summary>
        public bool CanStartUpgrade() => IsStructureInteractable && Building.GetUnlockedNextLevelBuildings().Any();

        public bool CanUpgradeStructure(IBuildableArchetype archetype, bool checkResources) =>
            archetype is PCBuilding next && CanStartUpgrade() && Building.GetUnlockedNextLevelBuildings().Contains(next) &&
            (!checkResources || Building.Manager.ResourceManager.HaveResources(next.GetConstructionMaterials().ValueByResource));

        /// <summary>
        /// Whether the next level fits where this one stands: each tile it needs is free or this
        /// building's own.
        /// </summary>
        public bool CheckUpgradeAreaCohesion(PCBuilding nextLevel)
        {
            var structure = GetStructureInstance();
            if (!nextLevel || !structure)
            {
                return false;
            }
            // Without a grid, the next level fits only if it is no wider and no longer than this
            // one.
            var grid = PC.TerrainGrid.PCTerrainGridController.Instance;
            if (!grid)
            {
                return nextLevel.GetWidth() <= Building.GetWidth() && nextLevel.GetLength() <= Building.GetLength();
            }
            // The tiles are computed at the current position, rotation and scale. A null list or a
            // null tile, such as one off the grid, means it does not fit.
            var tiles = grid.GetTileListForNewObject(nextLevel, structure.VisualPosition, structure.ShouldSwapSlotSizeBecauseOfRotation(), structure.ScaleBonus, structure.RotationIndex);
            return tiles != null && tiles.All(t => t != null && (!t.Content.IsSomeStructure() || t.Content.GetStructure() == structure));
        }

        /// <summary>
        /// Starts building the next level over this one.
        /// </summary>
        public void Upgrade(PCBuilding nextLevel) => Building.Manager.StartUpgrade(this, nextLevel, false);

        /// <summary>
        /// Puts the next level in place at once.
        /// </summary>
        public void UpgradeImmediate(PCBuilding nextLevel) => Building.Manager.StartUpgrade(this, nextLevel, true);

        #endregion

        #region Heaps and deposits

        /// <summary>
        /// Puts products on its heap, or straight into the stock when it keeps none of them.
        /// </summary>
        public void AddProducts(PCResource resource, int amount)
        {
            // Zero and negative amounts add nothing.
            if (amount <= 0)
            {
                return;
            }
            var heap = HeapManager.GetHeap(resource);
            // Whatever the heap does not take goes to the stock. Example: a heap with room for 3
            // given 5 takes 3, and 2 go to the resource manager. Without a heap for the resource,
            // all 5 go.
            int added = heap ? heap.Add(amount) : 0;
            var rest = new ValueByResourceData { { resource, amount - added } };
            if (amount - added > 0 || !heap)
            {
                Building.Manager.ResourceManager.ReturnResources(rest);
            }
        }

        /// <summary>
        /// Any entry in the list counts; groups are not checked for being active.
        /// </summary>
        public bool IsInSomeActiveDepositGroup() => DepositGroups.Count > 0;

        public void AddToDepositGroup(PCDepositGroup group)
        {
            // The group is added without a duplicate check, so the list can hold it twice.
            DepositGroups.Add(group);
            EventNonSerializedAddedToDepositGroup?.Invoke(group);
        }

        public void RemoveFromDepositGroup(PCDepositGroup group)
        {
            // The event is raised only when the group was in the list.
            if (DepositGroups.Remove(group))
            {
                EventNonSerializedRemovedFromDepositGroup?.Invoke(group);
            }
        }

        public bool IsCollectionAreaManagingActivated() => CollectionAreaManaging;

        public void OnCollectionAreaManagingChanged(bool active, bool showAreas, bool refresh)
        {
            CollectionAreaManaging = active;
            EventNonSerializedCollectionAreaManagingChanged?.Invoke(active, showAreas, refresh);
        }

        public bool IsResourceGatheringWorkforceActivated() => ResourceGatheringWorkforce;

        public void OnResourceGatheringWorkforceChanged(bool active)
        {
            ResourceGatheringWorkforce = active;
            // Listeners also get whether the building is in any deposit group.
            EventNonSerializedResourceGatheringWorkforceChanged?.Invoke(active, IsInSomeActiveDepositGroup());
        }

        /// <summary>
        /// The deposit group it works was highlighted or not.
        /// </summary>
        public void OnDepositGroupHighlightChanged(bool highlighted) => EventNonSerializedHighlightChanged?.Invoke(highlighted);

        #endregion

        #region Details provider

        public PCBuilding ProvideBuilding => Building;

        public PCBuildingInstance ProvideBuildingInstance => this;

        /// <summary>
        /// A building is never a road.
        /// </summary>
        public PCLogisticRoad ProvideRoad => null;

        #endregion
    }
}
