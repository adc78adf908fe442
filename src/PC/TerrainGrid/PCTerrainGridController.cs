using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.Logistics;
using PC.WorldView;
using UnityEngine;
using VM;
using Zenject;

namespace PC.TerrainGrid
{
    /// <summary>
    /// The island grid in the scene: builds the tiles from the map of
    /// <see cref="PCTerrainGridManager"/> when it wakes, in sections of
    /// <see cref="SectionSize"/> tiles, and answers where tiles are, which tiles an object would
    /// take and whether it can stand there. Requests to focus the camera or show effects on the
    /// grid go out through its events.
    /// </summary>
    public class PCTerrainGridController : MonoBehaviour
    {
        public static PCTerrainGridController Instance { get; private set; }

        /// <summary>
        /// The side of a section, in tiles.
        /// </summary>
        public int SectionSize = 16;
        public PCTerrainGridFogOfWarController TerrainGridFogOfWarController;

        [Inject] public PCTerrainGridManager TerrainGridManager { get; private set; }
        [Inject] public PCDefaults Defaults { get; private set; }
        [Inject] public IGameManager GameManager { get; private set; }
        [Inject] public GenericMonoFactory GenericMonoFactory { get; private set; }
        [Inject] private PCTilesDefinitionsManager TilesDefinitionsManager;
        [InjectOptional] public PCClusterManager ClusterManager { get; private set; }
        [InjectOptional] private PCWorldObjectController WorldObjectController;

        private PCTerrainGridTile[,] Tiles = new PCTerrainGridTile[0, 0];

        public List<PCTerrainGridSectionController> TerrainSections { get; } = new List<PCTerrainGridSectionController>();
        public PCTerrainRegionAvailabilityController TerrainRegionAvailabilityController { get; private set; }

        /// <summary>
        /// The texture behind the grid overlay, one pixel a tile.
        /// </summary>
        public Texture2D InteractionTexture { get; private set; }

        public int UnitsPerTile => TerrainGridManager.UnitsPerTile;
        public PCWaterManager WaterManager => TerrainGridManager.WaterManager;
        public RTS_Camera Get_Main_RTS_Camera => RTS_Camera.Instance;

        public int GetMinTileIndexX => 0;
        public int GetMinTileIndexY => 0;
        public int GetMaxTileIndexX => Tiles.GetLength(0) - 1;
        public int GetMaxTileIndexY => Tiles.GetLength(1) - 1;
        public int GetGlobalTilesCountX => Tiles.GetLength(0);
        public int GetGlobalTilesCountY => Tiles.GetLength(1);

        #region Events

        /// <summary>
        /// Raised for a tile whose overlay colour must be updated: the tile, whether the object
        /// can stand there, whether the materials are there, and whether an editing mode marks it.
        /// </summary>
        public event Action<PCTerrainGridTile, bool, bool, bool> OnUpdateInteractionTextureEvent;
        public event Action<PCStructureInstance, bool, bool, bool> EventStructureFocusRequested;
        public event Action<PCCluster, bool> EventSelectedClusterFocusRequested;
        public event Action<Transform, bool> EventTransformFocusRequested;
        public event Action<PCLogisticExplorationPoint> EventExplorationPointFocusRequested;
        public event Action<PCLogisticExplorationPoint> EventExplorationFlareRequested;
        public event Action<PCStructureInstance, GameObject, bool> EventStructureAddEffectRequested;
        public event Action<PCStructureInstance, GameObject> EventStructureRemoveEffectRequested;
        public event Action<IPCMovableBuilding> EventBuildingMoveRequested;
        public event Action<PCMovingBuildingInstance> EventMovingBuildingInstanceFocusRequested;
        public event Action<PCCitizen> EventCitizenFocusRequested;
        public event Action<PCStructureInstance, bool> EventSpecialVisibilityActivate;
        public event Action EventDeselectCurrentRequested;

        #endregion

        private void Awake()
        {
            Instance = this;
            BuildGrid();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Builds the tiles, their sections and regions from the map.
        /// </summary>
        private void BuildGrid()
        {
            var rows = TerrainGridManager.MapRows;
            int size = TerrainGridManager.TerrainSize;
            Tiles = new PCTerrainGridTile[size, size];
            foreach (var section in TerrainSections)
            {
                Destroy(section.gameObject);
            }
            TerrainSections.Clear();
            TerrainRegionAvailabilityController = new PCTerrainRegionAvailabilityController(this, TerrainGridManager);
            for (int y = 0; y < rows.Count; y++)
            {
                for (int x = 0; x < rows[y].Length; x++)
                {
                    var key = TerrainGridManager.GetMapKey(rows[y][x]);
                    if (key == null || !key.Tile)
                    {
                        continue;
                    }
                    var section = GetOrCreateSection(x / SectionSize, y / SectionSize);
                    var tile = new PCTerrainGridTile(this, section, x, y, TilesDefinitionsManager.GetTileDefinition(key.Tile.Data.ID) ?? new PCTileDefinitionInstance(key.Tile),
                        key.TerrainID, key.Tile.Data.Height);
                    Tiles[x, y] = tile;
                }
            }
            InteractionTexture = new Texture2D(Mathf.Max(1, size), Mathf.Max(1, size));
            TerrainRegionAvailabilityController.RecalculateRegions();
            if (TerrainGridFogOfWarController)
            {
                TerrainGridFogOfWarController.Initialize(this);
            }
        }

        private PCTerrainGridSectionController GetOrCreateSection(int sectionX, int sectionY)
        {
            var section = TerrainSections.Find(s => s.SectionIndex == new Vector2Int(sectionX, sectionY));
            if (!section)
            {
                var sectionObject = new GameObject($"Section {sectionX}x{sectionY}");
                sectionObject.transform.SetParent(transform, false);
                section = sectionObject.AddComponent<PCTerrainGridSectionController>();
                section.Initialize(this, new Vector2Int(sectionX, sectionY));
                TerrainSections.Add(section);
            }
            return section;
        }

        #region Tiles

        public PCTerrainGridTile GetTile(int x, int y)
        {
            return x >= 0 && y >= 0 && x < Tiles.GetLength(0) && y < Tiles.GetLength(1) ? Tiles[x, y] : null;
        }

        public bool TryGetTile(int x, int y, ref PCTerrainGridTile tile)
        {
            tile = GetTile(x, y);
            return tile != null;
        }

        public PCTerrainGridTile GetTile(Vector2Int position) => GetTile(position.x, position.y);

        private Vector2Int GetTileIndexAtPos(Vector3 position)
        {
            return new Vector2Int(Mathf.FloorToInt(position.x / UnitsPerTile), Mathf.FloorToInt(position.z / UnitsPerTile));
        }

        /// <summary>
        /// The tile under a world position, or null off the grid.
        /// </summary>
        public PCTerrainGridTile GetTileAtPos(Vector3 position) => GetTile(GetTileIndexAtPos(position));

        /// <summary>
        /// The tile under a world position, or the nearest tile of the grid off it.
        /// </summary>
        public PCTerrainGridTile GetSafeTileAtPos(Vector3 position)
        {
            var index = GetTileIndexAtPos(position);
            index.x = Mathf.Clamp(index.x, GetMinTileIndexX, Mathf.Max(0, GetMaxTileIndexX));
            index.y = Mathf.Clamp(index.y, GetMinTileIndexY, Mathf.Max(0, GetMaxTileIndexY));
            return GetTile(index) ?? AllTiles().OrderBy(t => (t.CenterPosition - position).sqrMagnitude).FirstOrDefault();
        }

        public PCTerrainGridTile GetBottomNeighborTile(PCTerrainGridTile tile) => tile == null ? null : GetTile(tile.GlobalIndex_X, tile.GlobalIndex_Y - 1);

        public PCTerrainGridTile GetLeftNeighborTile(PCTerrainGridTile tile) => tile == null ? null : GetTile(tile.GlobalIndex_X - 1, tile.GlobalIndex_Y);

        public IEnumerable<PCTerrainGridTile> AllTiles() => Tiles.Cast<PCTerrainGridTile>().Where(t => t != null);

        public PCTerrainGridSectionController GetSectionByPosition(float x, float z, bool safe)
        {
            var position = new Vector3(x, 0f, z);
            return (safe ? GetSafeTileAtPos(position) : GetTileAtPos(position))?.ParentSection;
        }

        /// <summary>
        /// Height of the ground at a world position; with <paramref name="useWaterSurface"/> the
        /// water surface where the tile is under water.
        /// </summary>
        public float GetTerrainHeightAtPosition(Vector3 position, bool useWaterSurface = true)
        {
            var tile = GetSafeTileAtPos(position);
            return tile == null ? 0f : useWaterSurface ? tile.GameplayHeight : tile.GroundHeight;
        }

        /// <summary>
        /// The tiles of the rectangle between <paramref name="startTile"/> and
        /// <paramref name="endTile"/> grown by <paramref name="circleRange"/> tiles, the grown part
        /// rounded as a circle around the rectangle. Tiles of closed terrain, hidden tiles and
        /// tiles of unavailable regions count only when asked for. Returns whether the area holds
        /// any tile.
        /// </summary>
        public bool GetAreaTiles(ref List<PCTerrainGridTile> tiles, PCTerrainGridTile startTile, PCTerrainGridTile endTile, int circleRange,
            bool includeClosedTerrain, bool includeHidden, bool includeWater, bool includeUnavailableRegions, bool includeDeepWater)
        {
            tiles = tiles ?? new List<PCTerrainGridTile>();
            tiles.Clear();
            if (startTile == null)
            {
                return false;
            }
            endTile = endTile ?? startTile;
            int minX = Mathf.Min(startTile.GlobalIndex_X, endTile.GlobalIndex_X), maxX = Mathf.Max(startTile.GlobalIndex_X, endTile.GlobalIndex_X);
            int minY = Mathf.Min(startTile.GlobalIndex_Y, endTile.GlobalIndex_Y), maxY = Mathf.Max(startTile.GlobalIndex_Y, endTile.GlobalIndex_Y);
            for (int x = minX - circleRange; x <= maxX + circleRange; x++)
            {
                for (int y = minY - circleRange; y <= maxY + circleRange; y++)
                {
                    int dx = Mathf.Max(0, minX - x, x - maxX), dy = Mathf.Max(0, minY - y, y - maxY);
                    var tile = GetTile(x, y);
                    if (tile == null || dx * dx + dy * dy > circleRange * circleRange
                        || (!includeClosedTerrain && tile.IsInClosedTerrain())
                        || (!includeHidden && tile.IsHiddenInFogOfWar)
                        || (!includeWater && tile.IsWater())
                        || (!includeDeepWater && tile.IsDeepWater())
                        || (!includeUnavailableRegions && !tile.IsOnAvailableRegion()))
                    {
                        continue;
                    }
                    tiles.Add(tile);
                }
            }
            return tiles.Count > 0;
        }

        /// <summary>
        /// Whether the rectangle of tiles from <paramref name="bottomLeft"/> to
        /// <paramref name="topRight"/> touches the given rectangle grown by
        /// <paramref name="range"/> tiles.
        /// </summary>
        public static bool AreRectTilesInRectWithAdditionalRange(PCTerrainGridTile bottomLeft, PCTerrainGridTile topRight, int minX, int minY, int maxX, int maxY, int range)
        {
            if (bottomLeft == null || topRight == null)
            {
                return false;
            }
            return bottomLeft.GlobalIndex_X <= maxX + range && topRight.GlobalIndex_X >= minX - range
                   && bottomLeft.GlobalIndex_Y <= maxY + range && topRight.GlobalIndex_Y >= minY - range;
        }

        #endregion

        #region Objects on the grid

        /// <summary>
        /// An object turned by an odd quarter lies with its width and depth swapped.
        /// </summary>
        public static bool ShouldSwapSlotSizeForObjectBecauseOfRotationIndex(int rotationIndex) => Mathf.Abs(rotationIndex) % 2 == 1;

        public Vector2Int GetSlotsSizeForObject(IVisibleArchetype archetype, bool shouldSwapSlotSize, int scaleBonus)
        {
            var size = (archetype != null ? archetype.GetSize() : Vector2Int.one) + Vector2Int.one * scaleBonus;
            return shouldSwapSlotSize ? new Vector2Int(size.y, size.x) : size;
        }

        /// <summary>
        /// The tiles an object of the archetype takes with its centre at the position, from the
        /// bottom left one to the top right one; tiles off the grid are left out.
        /// </summary>
        public List<PCTerrainGridTile> GetTileListForNewObject(IVisibleArchetype archetype, Vector3 position, bool shouldSwapSlotSize, int scaleBonus, int rotationIndex)
        {
            var size = GetSlotsSizeForObject(archetype, shouldSwapSlotSize, scaleBonus);
            var tiles = new List<PCTerrainGridTile>();
            int minX = Mathf.FloorToInt((position.x - (size.x - 1) * 0.5f * UnitsPerTile) / UnitsPerTile);
            int minY = Mathf.FloorToInt((position.z - (size.y - 1) * 0.5f * UnitsPerTile) / UnitsPerTile);
            for (int y = minY; y < minY + size.y; y++)
            {
                for (int x = minX; x < minX + size.x; x++)
                {
                    var tile = GetTile(x, y);
                    if (tile != null)
                    {
                        tiles.Add(tile);
                    }
                }
            }
            return tiles;
        }

        /// <summary>
        /// The centre tile of an object of the archetype at the position, the nearest grid tile
        /// when the position is off the grid.
        /// </summary>
        public PCTerrainGridTile GetSafeTileAtPosForObject(IBuildableArchetype archetype, Vector3 position, bool shouldSwapSlotSize, int scaleBonus)
        {
            var tiles = GetTileListForNewObject(archetype, position, shouldSwapSlotSize, scaleBonus, 0);
            return tiles.Count > 0 ? tiles[tiles.Count / 2] : GetSafeTileAtPos(position);
        }

        /// <summary>
        /// Snaps a cursor position so that an object of <paramref name="slots"/> tiles lines up with
        /// the tiles: odd sizes centre on a tile, even ones on a tile edge. Gives the snapped
        /// centre, the centre of the tile under it and the size in world units.
        /// </summary>
        public void GetFixedCursorPositionByObjectSize(Vector3 cursorPosition, Vector2Int slots, float unitsPerTile, float halfUnitsPerTile,
            ref Vector3 fixedPosition, ref Vector3 fixedCursorPositionWithOffset, ref Vector2 scaledSlots)
        {
            float Snap(float value, int size) => size % 2 == 1
                ? Mathf.Floor(value / unitsPerTile) * unitsPerTile + halfUnitsPerTile
                : Mathf.Round(value / unitsPerTile) * unitsPerTile;
            fixedPosition = new Vector3(Snap(cursorPosition.x, slots.x), cursorPosition.y, Snap(cursorPosition.z, slots.y));
            fixedCursorPositionWithOffset = new Vector3(fixedPosition.x - (slots.x % 2 == 0 ? halfUnitsPerTile : 0f), fixedPosition.y,
                fixedPosition.z - (slots.y % 2 == 0 ? halfUnitsPerTile : 0f));
            scaledSlots = new Vector2(slots.x * unitsPerTile, slots.y * unitsPerTile);
        }

        /// <summary>
        /// Whether the tiles an object of the archetype would take at the position are all on the
        /// grid, free (unless <paramref name="ignoreStructures"/>), open, and of a kind the
        /// archetype can stand on. The taken tiles are returned in <paramref name="tiles"/>.
        /// </summary>
        public bool CheckAreaForObject(ref List<PCTerrainGridTile> tiles, IBuildableArchetype archetype, Vector3 position, bool shouldSwapSlotSize, bool ignoreStructures,
            int scaleBonus, int rotationIndex, bool updateInteractionTexture, int additionalRange, bool haveMaterials, bool ignoreTileDefinitions, bool ignoreRegions,
            bool ignoreFogOfWar, bool allowUpgrade, PCTerrainGridSelectionStatusCollection statusCollection, bool isCurrentSelection, bool allowDeposits)
        {
            tiles = GetTileListForNewObject(archetype, position, shouldSwapSlotSize, scaleBonus, rotationIndex);
            var size = GetSlotsSizeForObject(archetype, shouldSwapSlotSize, scaleBonus);
            bool can = archetype != null && tiles.Count == size.x * size.y;
            var tilesGroup = archetype is IVisibleArchetype visible ? visible.GetFirstTilesGroup() : null;
            var centerTile = tiles.Count > 0 ? tiles[tiles.Count / 2] : null;
            foreach (var tile in tiles)
            {
                bool tileCan = true;
                if (!ignoreStructures && tile.Content.IsStructure
                    && !(allowUpgrade && IsBuildingUpgrade(tile, null, archetype, shouldSwapSlotSize, false))
                    && !(allowDeposits && IsOnDeposit(tile, null, archetype, shouldSwapSlotSize, false)))
                {
                    tileCan = false;
                }
                if (!ignoreTileDefinitions && tilesGroup != null && !tilesGroup.ContainsTileDefinition(tile.DefinitionAsset))
                {
                    tileCan = false;
                }
                if (tile.IsInClosedTerrain() || (!ignoreFogOfWar && tile.IsHiddenInFogOfWar))
                {
                    tileCan = false;
                }
                if (!ignoreRegions && centerTile != null && !tile.IsOnAvailableRegion(centerTile, tile.IsWater() == centerTile.IsWater()))
                {
                    tileCan = false;
                }
                can &= tileCan;
                if (updateInteractionTexture)
                {
                    OnUpdateInteractionTextureEvent?.Invoke(tile, tileCan, haveMaterials, true);
                }
            }
            return can;
        }

        public bool IsAvailableAreaForNewObject(ref List<PCTerrainGridTile> tiles, IBuildableArchetype archetype, Vector3 position, bool shouldSwapSlotSize, bool ignoreStructures,
            int scaleBonus, int rotationIndex, bool updateInteractionTexture, bool haveMaterials, bool allowUpgrade, bool isCurrentSelection, PCTerrainGridSelectionStatusCollection statusCollection)
        {
            return CheckAreaForObject(ref tiles, archetype, position, shouldSwapSlotSize, ignoreStructures, scaleBonus, rotationIndex, updateInteractionTexture, 0, haveMaterials,
                false, false, false, allowUpgrade, statusCollection, isCurrentSelection, true);
        }

        public bool IsAvailableAreaForNewObject(IBuildableArchetype archetype, Vector3 position, bool shouldSwapSlotSize, bool ignoreStructures, int scaleBonus, int rotationIndex,
            bool updateInteractionTexture, bool haveMaterials, bool allowUpgrade, bool isCurrentSelection, PCTerrainGridSelectionStatusCollection statusCollection)
        {
            List<PCTerrainGridTile> tiles = null;
            return IsAvailableAreaForNewObject(ref tiles, archetype, position, shouldSwapSlotSize, ignoreStructures, scaleBonus, rotationIndex, updateInteractionTexture,
                haveMaterials, allowUpgrade, isCurrentSelection, statusCollection);
        }

        /// <summary>
        /// Whether the archetype placed on the tile would be the next level of the building
        /// standing there.
        /// </summary>
        public bool IsBuildingUpgrade(PCTerrainGridTile tile, PCStructureInstance ignoredStructure, IBuildableArchetype archetype, bool shouldSwapSlotSize, bool checkWholeArea)
        {
            return tile != null && archetype is PCBuilding nextLevel && tile.TryGetStructure(out var structure) && structure != ignoredStructure
                   && structure.GetStructureContent() is PCBuildingInstance buildingInstance && buildingInstance.Building
                   && buildingInstance.Building.Asset.Data.NextLevelBuildings.Contains(nextLevel.Asset.Data.ID);
        }

        /// <summary>
        /// Whether a building of the archetype, one that needs a resource deposit, placed on the
        /// tile would stand on a resource deposit.
        /// </summary>
        public bool IsOnDeposit(PCTerrainGridTile tile, PCStructureInstance ignoredStructure, IBuildableArchetype archetype, bool shouldSwapSlotSize, bool checkWholeArea)
        {
            return tile != null && archetype is PCBuilding { RequireResourceDeposit: true } && tile.Content.IsSomeResource() && tile.Content.GetStructure() != ignoredStructure;
        }

        /// <summary>
        /// The tile an object of the archetype snaps to near the position: the centre of the
        /// building it would upgrade or of the deposit it would stand on, else the tile under it.
        /// </summary>
        public PCTerrainGridTile GetBestCenterTileForNewObject(IBuildableArchetype archetype, Vector3 position, bool shouldSwapSlotSize, int scaleBonus, int rotationIndex,
            bool canPreferRotation, bool checkWholeArea)
        {
            var tile = GetSafeTileAtPos(position);
            if (tile != null && (IsBuildingUpgrade(tile, null, archetype, shouldSwapSlotSize, checkWholeArea) || IsOnDeposit(tile, null, archetype, shouldSwapSlotSize, checkWholeArea))
                && tile.TryGetStructure(out var structure) && structure.CenterTile != null)
            {
                return structure.CenterTile;
            }
            return tile;
        }

        /// <summary>
        /// The ground height an object of the archetype gets at the position: the highest ground
        /// under it.
        /// </summary>
        public float GetNewTerrainHeightForNewObject(IBuildableArchetype archetype, Vector3 position, bool shouldSwapSlotSize, PCTerrainGridTile tileUnder, int scaleBonus, int rotationIndex)
        {
            var tiles = GetTileListForNewObject(archetype, position, shouldSwapSlotSize, scaleBonus, rotationIndex);
            return tiles.Count > 0 ? tiles.Max(t => t.GameplayHeight) : tileUnder?.GameplayHeight ?? 0f;
        }

        /// <summary>
        /// Makes the ground under a new object ready: flattened to the centre tile's height when
        /// asked. The returned callback levels the tiles again once the object's ground is set.
        /// </summary>
        public Action PrepareTerrainForNewObject(Vector2Int slotsSize, Vector3 position, PCTerrainGridTile centerTile, Vector3 deltaMoveToAlign,
            bool refreshSlotsHeightAfterSetup, bool makeTilesFlat, bool shouldSwapSlotSize)
        {
            var center = position + deltaMoveToAlign * UnitsPerTile;
            var tiles = new List<PCTerrainGridTile>();
            int minX = Mathf.FloorToInt((center.x - (slotsSize.x - 1) * 0.5f * UnitsPerTile) / UnitsPerTile);
            int minY = Mathf.FloorToInt((center.z - (slotsSize.y - 1) * 0.5f * UnitsPerTile) / UnitsPerTile);
            for (int x = minX; x < minX + slotsSize.x; x++)
            {
                for (int y = minY; y < minY + slotsSize.y; y++)
                {
                    var tile = GetTile(x, y);
                    if (tile != null)
                    {
                        tiles.Add(tile);
                    }
                }
            }
            void Flatten()
            {
                if (centerTile == null)
                {
                    return;
                }
                foreach (var tile in tiles.Where(t => !t.IsWater()))
                {
                    tile.GroundHeight = centerTile.GroundHeight;
                }
            }
            if (makeTilesFlat)
            {
                Flatten();
            }
            return refreshSlotsHeightAfterSetup ? Flatten : (Action)null;
        }

        /// <summary>
        /// Frees the tiles a structure took; with <paramref name="cleanTileType"/> the ground under
        /// it is levelled back to its tile kind's height. With
        /// <paramref name="onlyIfNoActiveObjects"/> nothing happens while another structure still
        /// stands on the centre tile. Returns whether the area was cleaned.
        /// </summary>
        public bool CleanArea(PCTerrainGridTile centerTile, PCStructureInstance structure, bool cleanTileType, bool onlyIfNoActiveObjects, List<PCTerrainGridTile> occupiedTiles)
        {
            if (centerTile == null)
            {
                return false;
            }
            var tiles = occupiedTiles != null && occupiedTiles.Count > 0 ? occupiedTiles : new List<PCTerrainGridTile> { centerTile };
            if (onlyIfNoActiveObjects && centerTile.Content.GetStructure() && centerTile.Content.GetStructure() != structure)
            {
                return false;
            }
            foreach (var tile in tiles)
            {
                if (!structure || tile.Content.TileStructure.Structure == structure)
                {
                    tile.Content.TileStructure.Clear();
                }
                if (!structure || tile.Content.TilePlatformStructure.Structure == structure)
                {
                    tile.Content.TilePlatformStructure.Clear();
                }
                if (cleanTileType && tile.DefinitionAsset)
                {
                    tile.GroundHeight = tile.DefinitionAsset.Data.Height;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts demounting the structure on the tile; false when there is none.
        /// </summary>
        public bool DemountObjectAtTile(PCTerrainGridTile tile)
        {
            if (tile == null || !tile.TryGetStructure(out var structure) || !WorldObjectController)
            {
                return false;
            }
            WorldObjectController.DemountObject(structure);
            return true;
        }

        /// <summary>
        /// Cancels the demounting of the structure on the tile.
        /// </summary>
        public void CancelDemountObjectAtTile(PCTerrainGridTile tile)
        {
            if (tile != null && tile.TryGetStructure(out var structure) && structure.GetStructureContent() is PCDeconstructionCommand command)
            {
                command.Cancel();
            }
        }

        /// <summary>
        /// Whether platforms on the given tiles close off a district: a platform tile (any of them
        /// with <paramref name="considerAllTiles"/>, else the two ends) borders the land of another
        /// region.
        /// </summary>
        public bool ShouldPlatformCreateClusterWalls(IEnumerable<PCTerrainGridTile> platformTiles, bool considerAllTiles)
        {
            var tiles = platformTiles?.Where(t => t != null).ToList() ?? new List<PCTerrainGridTile>();
            var candidates = considerAllTiles || tiles.Count < 2 ? tiles : new List<PCTerrainGridTile> { tiles[0], tiles[tiles.Count - 1] };
            return candidates.Any(tile => tile.GetHorizontalAndVerticalNeighborTiles()
                .Any(n => !tiles.Contains(n) && !n.IsWater() && n.RegionAvailabilityID != tile.RegionAvailabilityID));
        }

        #endregion

        #region Overlay

        /// <summary>
        /// Marks the overlay of the rectangle of tiles from <paramref name="bottomLeft"/> to
        /// <paramref name="topRight"/>, grown by <paramref name="additionalRange"/>, or clears it.
        /// </summary>
        public void MarkAreaTiles(PCTerrainGridTile bottomLeft, PCTerrainGridTile topRight, int additionalRange, bool mark, bool updateInteractionTexture, bool highlighted,
            bool haveMaterials, bool onlyGround)
        {
            if (bottomLeft == null || topRight == null)
            {
                return;
            }
            for (int x = bottomLeft.GlobalIndex_X - additionalRange; x <= topRight.GlobalIndex_X + additionalRange; x++)
            {
                for (int y = bottomLeft.GlobalIndex_Y - additionalRange; y <= topRight.GlobalIndex_Y + additionalRange; y++)
                {
                    var tile = GetTile(x, y);
                    if (tile == null || (onlyGround && tile.IsWater()))
                    {
                        continue;
                    }
                    tile.HighlightedByEditingMode = mark ? PCTerrainGridTile.EHighlightByEditingModeType.Highlight : PCTerrainGridTile.EHighlightByEditingModeType.NoHighlight;
                    if (updateInteractionTexture)
                    {
                        var color = highlighted ? TerrainGridManager.DepositGroupRangeAvailableHighlighted : TerrainGridManager.DepositGroupRangeInView;
                        tile.TryUpdateInteractionPixel(mark ? color.GetColorForShader() : new Color(0f, 0f, 0f, 0f), false, !mark);
                    }
                }
            }
        }

        public void UpdateInteractionTextureByTiles(IEnumerable<PCTerrainGridTile> tiles, bool can, bool haveMaterials)
        {
            foreach (var tile in tiles ?? Enumerable.Empty<PCTerrainGridTile>())
            {
                OnUpdateInteractionTextureEvent?.Invoke(tile, can, haveMaterials, true);
            }
        }

        public void UpdateInteractionTextureByStructure(PCStructureInstance structure, bool can, bool haveMaterials)
        {
            if (structure)
            {
                UpdateInteractionTextureByTiles(structure.OccupiedTiles, can, haveMaterials);
            }
        }

        /// <summary>
        /// Hands the overlay material the highlighted area (its centre, size and range) and the
        /// area of a deposit distribution; returns whether the overlay has anything to show.
        /// </summary>
        public static bool RefreshTerrainGridMaterial(Material material, Vector3 highlightedArea, int slotsX, int slotsY, int objectRange,
            Vector3 depositDistributionArea, int depositSlotsX, int depositSlotsY, bool globalHighlight)
        {
            bool hasArea = highlightedArea.x > int.MinValue;
            bool hasDepositArea = depositDistributionArea.x > int.MinValue;
            if (material)
            {
                material.SetVector(Shader.PropertyToID("_HighlightedArea"), new Vector4(highlightedArea.x, highlightedArea.z, slotsX, slotsY));
                material.SetFloat(Shader.PropertyToID("_HighlightedRange"), objectRange);
                material.SetVector(Shader.PropertyToID("_DepositDistributionArea"),
                    new Vector4(depositDistributionArea.x, depositDistributionArea.z, depositSlotsX, depositSlotsY));
                material.SetFloat(Shader.PropertyToID("_GlobalHighlight"), globalHighlight ? 1f : 0f);
            }
            return hasArea || hasDepositArea || globalHighlight;
        }

        #endregion

        #region Requests

        public void RequestFocusOnStructureInstance(PCStructureInstance structure, bool selectStructure = false, bool lockInput = false, bool canBeOverwritten = true)
        {
            EventStructureFocusRequested?.Invoke(structure, selectStructure, lockInput, canBeOverwritten);
        }

        public void RequestFocusOnSelectedCluster(PCCluster cluster, bool lockInput = false) => EventSelectedClusterFocusRequested?.Invoke(cluster, lockInput);

        public void RequestFocusOnTransform(Transform target, bool lockInput = false) => EventTransformFocusRequested?.Invoke(target, lockInput);

        public void RequestFocusOnExplorationPoint(PCLogisticExplorationPoint explorationPoint)
        {
            if (explorationPoint != null)
            {
                EventExplorationPointFocusRequested?.Invoke(explorationPoint);
            }
        }

        public void RequestExplorationFlare(PCLogisticExplorationPoint explorationPoint) => EventExplorationFlareRequested?.Invoke(explorationPoint);

        public void RequestStructureEffect(PCStructureInstance structure, GameObject effect, bool scaleToBuilding)
        {
            EventStructureAddEffectRequested?.Invoke(structure, effect, scaleToBuilding);
        }

        #endregion
    }
}
