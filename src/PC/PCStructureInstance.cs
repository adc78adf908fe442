using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Logistics;
using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A structure standing on the grid: where it stands and how it is turned and scaled, what
    /// was placed (its archetype) and what it holds now (a construction, a building, a
    /// demolition...), its states and the services reaching it. Raises its events when its
    /// content, deposit, visibility or looks change.
    /// </summary>
    public class PCStructureInstance : PCWorldObject, IStructureDetailsProvider
    {
        private IBuildableArchetype Archetype;
        private PCStructureContent Content;
        private PCResourceDepositInstance DepositInstance;
        private PCResourceSupplyManager SupplyManager;

        public PCTerrainGridTile CenterTile { get; private set; }
        public List<PCTerrainGridTile> OccupiedTiles { get; } = new List<PCTerrainGridTile>();
        public PCTerrainGridTile BottomLeftTile { get; private set; }
        public PCTerrainGridTile TopRightTile { get; private set; }
        public PCWorldObjectGridCoords GridCoords { get; private set; }
        public int RotationIndex { get; private set; }
        public int ScaleBonus { get; private set; }
        public float VisualScaleBonus { get; private set; }
        public Vector3 VisualPosition { get; private set; }

        /// <summary>
        /// Where its model stands in its view: at the view's origin, which stands at the visual
        /// position.
        /// </summary>
        public Vector3 VisualLocalPosition => Vector3.zero;

        /// <summary>
        /// How its model is turned in its view, which itself turns by the rotation index.
        /// </summary>
        public Quaternion VisualLocalRotation => Quaternion.identity;

        /// <summary>
        /// Zero: its model keeps the prefab's scale, which the view rescales for a legacy prefab
        /// and grows by the visual scale bonus.
        /// </summary>
        public Vector3 VisualLocalScale => Vector3.zero;
        public PCStructureStatesManager StatesManager { get; private set; }
        public PCStructureFunctionsInfluencesCache FunctionsInfluencesCache { get; } = new PCStructureFunctionsInfluencesCache();

        /// <summary>
        /// The tile where carriers come to and from it.
        /// </summary>
        public PCLogisticPoint LogisticPoint { get; set; }

        /// <summary>
        /// Whether it was placed with the map and waits to be set up until it is first needed.
        /// </summary>
        public bool RequiredLazyInitialization { get; private set; }

        /// <summary>
        /// Whether its construction is an upgrade built over a standing building.
        /// </summary>
        public bool IsThisBuildingOverrideCommand { get; set; }

        /// <summary>
        /// The view that shows it, kept here to find it fast.
        /// </summary>
        public object WorldViewStructureHelperObject { get; set; }

        /// <summary>
        /// One-shot hooks run just before its view is made.
        /// </summary>
        public Action EventNonSerializedBeforeCreatingView;

        public event Action<PCStructureInstance> EventLazyInitizalization;
        public event Action<PCStructureContent, PCStructureContent> EventNonSerializedContentChanged;
        public event Action<PCResourceDepositInstance, PCResourceDepositInstance> EventNonSerializedDepositInstanceChanged;
        public event Action<PCCitizen> EventNonSerializedCitizenDead;
        public event Action EventNonSerializedUpdateBridgeVisuals;
        public event Action EventNonSerializedUpdatePrefabModificators;

        /// <summary>
        /// A structure of the archetype on the given tiles, centred on the center tile.
        /// </summary>
        public static PCStructureInstance Create(IBuildableArchetype archetype, PCTerrainGridTile centerTile, IEnumerable<PCTerrainGridTile> tiles,
            Vector3 visualPosition, int rotationIndex, int scaleBonus, float visualScaleBonus, bool requiredLazyInitialization = false)
        {
            var structure = CreateInstance<PCStructureInstance>();
            structure.Archetype = archetype;
            structure.name = (archetype as UnityEngine.Object) ? ((UnityEngine.Object)archetype).name : "Structure";
            structure.CenterTile = centerTile;
            structure.OccupiedTiles.AddRange(tiles.Where(t => t != null));
            if (structure.OccupiedTiles.Count == 0 && centerTile != null)
            {
                structure.OccupiedTiles.Add(centerTile);
            }
            structure.BottomLeftTile = structure.OccupiedTiles.OrderBy(t => t.GlobalIndex_X + t.GlobalIndex_Y).FirstOrDefault();
            structure.TopRightTile = structure.OccupiedTiles.OrderByDescending(t => t.GlobalIndex_X + t.GlobalIndex_Y).FirstOrDefault();
            structure.VisualPosition = visualPosition;
            structure.RotationIndex = rotationIndex;
            structure.ScaleBonus = scaleBonus;
            structure.VisualScaleBonus = visualScaleBonus;
            structure.RequiredLazyInitialization = requiredLazyInitialization;
            structure.StatesManager = PCStructureStatesManager.Create(structure);
            structure.GridCoords = PCWorldObjectGridCoords.Create(structure);
            structure.LogisticPoint = centerTile != null ? Logistics.PCLogisticPoint.Create(centerTile, structure) : null;
            foreach (var tile in structure.OccupiedTiles)
            {
                tile.Content.TileStructure.Set(structure, structure.OccupiedTiles);
            }
            return structure;
        }

        #region Place and size

        public Vector2Int SlotsSize
        {
            get
            {
                var size = new Vector2Int(GetWidth() + ScaleBonus, GetLength() + ScaleBonus);
                return ShouldSwapSlotSizeBecauseOfRotation() ? new Vector2Int(size.y, size.x) : size;
            }
        }

        public int GetWidth() => Archetype != null ? Archetype.GetWidth() : 1;

        public int GetLength() => Archetype != null ? Archetype.GetLength() : 1;

        public Vector2Int GetSize() => new Vector2Int(GetWidth(), GetLength());

        public int GetSlotsXInWorld() => SlotsSize.x;

        public int GetSlotsYInWorld() => SlotsSize.y;

        public bool ShouldSwapSlotSizeBecauseOfRotation() => PCTerrainGridController.ShouldSwapSlotSizeForObjectBecauseOfRotationIndex(RotationIndex);

        public void SetRotationIndex(int rotationIndex)
        {
            RotationIndex = rotationIndex;
            EventNonSerializedUpdatePrefabModificators?.Invoke();
            EventNonSerializedUpdateBridgeVisuals?.Invoke();
        }

        /// <summary>
        /// Puts its model back at its place in the view, turned with the view; the scale stays as
        /// the view set it.
        /// </summary>
        public void ApplyVisualTransformation(Transform target)
        {
            target.localPosition = VisualLocalPosition;
            target.localRotation = VisualLocalRotation;
        }

        #endregion

        #region Archetype and look

        public IBuildableArchetype GetBuildableArchetype() => WasDisposed() ? null : Archetype;

        public IBuildableArchetype GetBuildableArchetypeUnsafe() => Archetype;

        public bool TryGetBuildableArchetype(out IBuildableArchetype archetype)
        {
            archetype = GetBuildableArchetype();
            return archetype != null;
        }

        public GameObject GetPrefab() => Archetype?.GetPrefab();

        public List<GameObject> GetAllAvailablePrefabs() => Archetype is PCBuilding building ? building.GetAllAvailablePrefabs() : new List<GameObject> { GetPrefab() };

        public Color GetPrimitiveColor() => Archetype != null ? Archetype.GetPrimitiveColor() : Color.white;

        public EStructureType StructureType => GetStructureType();

        public EStructureType GetStructureType() => Content ? Content.GetStructureType() : EStructureType.NONE;

        #endregion

        #region Content

        public PCStructureContent GetStructureContent() => Content;

        public bool HaveContent() => Content;

        public bool TryGetContent(out PCStructureContent content)
        {
            content = Content;
            return content;
        }

        /// <summary>
        /// Puts the new content in place of the old one and tells the listeners.
        /// </summary>
        public void SetContent(PCStructureContent content)
        {
            var old = Content;
            Content = content;
            if (content)
            {
                content.SetStructureInstance(this);
                if (content is PCBuildingInstance building)
                {
                    Archetype = building.Building;
                }
            }
            EventNonSerializedContentChanged?.Invoke(old, content);
        }

        public PCBuildingInstance BuildingInstance => Content as PCBuildingInstance;

        public PCConstructionCommand GetConstructingCommand() => Content as PCConstructionCommand;

        public bool IsConstructingCommand() => Content is PCConstructionCommand;

        public bool IsDeconstructionCommand() => Content is PCDeconstructionCommand;

        public bool IsAnyConstructionOrDeconstructionCommand() => IsConstructingCommand() || IsDeconstructionCommand();

        public bool IsDuringDeconstruction() => IsDeconstructionCommand();

        public bool IsBuiltStructure() => Content && !IsAnyConstructionOrDeconstructionCommand();

        public bool IsOrWillBeBuilding() => Archetype is PCBuilding;

        public bool IsOrWillBeRoad() => Archetype is PCLogisticRoad;

        public bool IsOrWillBeRegionsConnector() => Archetype is PCLogisticRoad road && road.IsRegionsConnector();

        public bool IsBuildingWithFunction(PCDataBuildingsModesTuple.EFunctionType type) => BuildingInstance && BuildingInstance.Building.ContainsFunctionOfType(type);

        public bool IsBuildingWithPriority(bool includeConstruction) =>
            BuildingInstance ? BuildingInstance.GetWorkforceSlots() > 0 : includeConstruction && IsAnyConstructionOrDeconstructionCommand();

        public bool IsDerelict() => Archetype is PCBuilding building && building.IsDerelict;

        public bool IsResourceDepositBuilding() => DepositInstance;

        public bool CanDemountOrCancelConstructingNow() => !WasDisposed() && !IsDeconstructionCommand() && Content;

        /// <summary>
        /// Whether the building can be placed over this one: an unlocked next level of it, or a
        /// building of the same size over a deposit it works.
        /// </summary>
        public bool CanAdaptOrUpgradeStructure(PCBuilding building)
        {
            if (!building || !BuildingInstance)
            {
                return false;
            }
            return BuildingInstance.Building.GetUnlockedNextLevelBuildings().Contains(building) ||
                   (IsResourceDepositBuilding() && building.RequireResourceDeposit && building.GetSize() == GetSize());
        }

        #endregion

        #region Deposit

        public PCResourceDepositInstance GetResourceDepositInstance() => DepositInstance;

        /// <summary>
        /// What it holds of the resources it needs: its construction's materials, or the
        /// depot of its building.
        /// </summary>
        public PCResourceSupplyManager GetSupplyManager()
        {
            if (!SupplyManager && Content is PCConstructionCommand construction)
            {
                SupplyManager = PCResourceSupplyManager.Create(construction.GetMaterials());
            }
            var depot = BuildingInstance ? BuildingInstance.GetFunctionInstanceByType<PCBuildingFunctionAccessPoint>() : null;
            return depot ? depot.GetResourceDepotModule().SupplyManager : SupplyManager;
        }

        public bool HasResourceDepositInstance() => DepositInstance;

        public void SetResourceDepositInstance(PCResourceDepositInstance deposit)
        {
            var old = DepositInstance;
            DepositInstance = deposit;
            EventNonSerializedDepositInstanceChanged?.Invoke(old, deposit);
        }

        #endregion

        #region Citizens and statuses

        /// <summary>
        /// The citizens living or working in it.
        /// </summary>
        public IEnumerable<PCCitizen> GetCitizensInside() => BuildingInstance ? BuildingInstance.GetCitizensInside() : Enumerable.Empty<PCCitizen>();

        /// <summary>
        /// The statuses of the citizens inside (of the tribes given, or all), counted per status
        /// within each category.
        /// </summary>
        public Dictionary<PCCitizenStatusCategoryAsset, Dictionary<PCCitizenStatusAsset, int>> GetCurrentStatusDataCountsByCategoryOnlyInside(IReadOnlyList<PCCitizenTribe> tribes) =>
            GetCitizensInside().Where(c => c.IsAlive() && (tribes == null || tribes.Count == 0 || tribes.Contains(c.Tribe)))
                .SelectMany(c => c.StatusManager.Statuses).Where(s => s.CategoryAsset)
                .GroupBy(s => s.CategoryAsset).ToDictionary(g => g.Key, g => g.GroupBy(s => s.Asset).ToDictionary(s => s.Key, s => s.Count()));

        /// <summary>
        /// Whether the statuses of the citizens inside show the causes of every death noted here.
        /// </summary>
        public bool DidCurrentStatusesCategoriesCoverDeathCausesInAllTribes()
        {
            var categories = GetCurrentStatusDataCountsByCategoryOnlyInside(null).Keys;
            var causes = StatesManager.GetAllDeathCasesesInAllTribesForNotification();
            return causes == null || causes.Keys.All(cause => categories.Contains(cause.CategoryAsset));
        }

        /// <summary>
        /// A citizen of this structure died of the cause.
        /// </summary>
        public void OnCitizenDead(PCCitizen citizen, PCCitizenStatusInstance cause)
        {
            StatesManager.AddDeathCase(citizen.Tribe, cause);
            EventNonSerializedCitizenDead?.Invoke(citizen);
        }

        public void RefreshStatuses() => StatesManager.RefreshStates();

        #endregion

        #region Life

        /// <summary>
        /// Sets up a structure that was waiting to be needed.
        /// </summary>
        public void LazyInitialization()
        {
            if (!RequiredLazyInitialization)
            {
                return;
            }
            RequiredLazyInitialization = false;
            EventLazyInitizalization?.Invoke(this);
        }

        public void UpdateAllVisualModificators()
        {
            EventNonSerializedUpdatePrefabModificators?.Invoke();
            EventNonSerializedUpdateBridgeVisuals?.Invoke();
        }

        /// <summary>
        /// Frees its tiles and ends it.
        /// </summary>
        public override void Dispose()
        {
            if (WasDisposed())
            {
                return;
            }
            foreach (var tile in OccupiedTiles.Where(t => t.Content.GetStructure() == this))
            {
                tile.Content.TileStructure.Clear();
            }
            base.Dispose();
        }

        public override void ClearCallbacks()
        {
            base.ClearCallbacks();
            EventLazyInitizalization = null;
            EventNonSerializedContentChanged = null;
            EventNonSerializedDepositInstanceChanged = null;
            EventNonSerializedCitizenDead = null;
            EventNonSerializedUpdateBridgeVisuals = null;
            EventNonSerializedUpdatePrefabModificators = null;
        }

        #endregion

        #region Details provider

        public PCBuilding ProvideBuilding => Archetype as PCBuilding;

        public PCBuildingInstance ProvideBuildingInstance => BuildingInstance;

        public PCStructureInstance ProvideStructureInstance => this;

        public PCLogisticRoad ProvideRoad => Archetype as PCLogisticRoad;

        #endregion
    }
}
