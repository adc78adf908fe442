using System;
using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// One tile of the island grid: its place and height, the kind of ground on it, what stands on
    /// it, the district walls along its edges, the region and closed terrain it belongs to and the
    /// colour it shows in the grid overlay.
    /// </summary>
    public class PCTerrainGridTile
    {
        public enum EHighlightByEditingModeType
        {
            NoHighlight,
            Highlight,
            CanHighlightInEditMode,
            CanHighlightInGameMode
        }

        /// <summary>
        /// A structure slot of the tile (the structure on it, or the platform under it).
        /// </summary>
        public class TileStructureData
        {
            private readonly PCTerrainGridTile Tile;

            public TileStructureData(PCTerrainGridTile tile)
            {
                Tile = tile;
            }

            public PCStructureInstance Structure { get; private set; }
            public List<PCTerrainGridTile> OccupiedTiles { get; } = new List<PCTerrainGridTile>();

            public void Set(PCStructureInstance structure, IEnumerable<PCTerrainGridTile> occupiedTiles)
            {
                Structure = structure;
                OccupiedTiles.Clear();
                if (occupiedTiles != null)
                {
                    OccupiedTiles.AddRange(occupiedTiles);
                }
                Tile?.EventContentChanged?.Invoke(Tile);
            }

            public void Clear() => Set(null, null);

            /// <summary>
            /// Whether the slot holds a structure; with <paramref name="includeDisposed"/> a
            /// destroyed one still counts.
            /// </summary>
            public bool IsSomething(bool includeDisposed) => includeDisposed ? Structure is object : Structure;

            public string GetTargetViewName() => Structure ? Structure.name : string.Empty;

            public object GetMainStructureReference() => Structure ? (object)Structure.GetBuildableArchetype() : null;

            public static implicit operator PCStructureInstance(TileStructureData data) => data?.Structure;
        }

        /// <summary>
        /// What the district overlay last computed for the tile.
        /// </summary>
        public class ClusterHighlightTileCacheData
        {
            public Color InteractionPixelColor;
            public int AllClusterTilesInRange_IsInStamp = -1;
            public int ClusterBitMask;
            public int ClusterBitMaskFrame = -1;
        }

        private readonly PCTerrainGridController Controller;
        private bool IsGoodBlueprint;
        private int MarkedInBuildingPhaseAtFrame = -1;

        public PCTerrainGridTile(PCTerrainGridController controller, PCTerrainGridSectionController section, int x, int y, PCTileDefinitionInstance tile, int closedTerrainID, float groundHeight)
        {
            Controller = controller;
            ParentSection = section;
            GlobalIndex_X = x;
            GlobalIndex_Y = y;
            Tile = tile;
            ClosedTerrainID = closedTerrainID;
            _GroundHeight = groundHeight;
            VisibilityController = new PCTerrainGridTileVisibilityController();
            Content = new PCTerrainGridTileContent(this);
        }

        public int GlobalIndex_X { get; }
        public int GlobalIndex_Y { get; }
        public PCTileDefinitionInstance Tile { get; }
        public PCTileDefinitionAsset DefinitionAsset => Tile?.Asset;
        public PCTerrainGridSectionController ParentSection { get; }
        public PCTerrainGridTileContent Content { get; }
        public List<PCClusterWall> ClusterWalls { get; } = new List<PCClusterWall>();

        /// <summary>
        /// The closed terrain the tile belongs to; 0 is open from the start.
        /// </summary>
        public int ClosedTerrainID { get; }

        /// <summary>
        /// The region of land connected to the tile by ground (0 for water).
        /// </summary>
        public int RegionAvailabilityID { get; set; }

        private float _GroundHeight;

        /// <summary>
        /// Height of the ground under the tile; a change makes its section rebuild its ground.
        /// </summary>
        public float GroundHeight
        {
            get => _GroundHeight;
            set
            {
                if (!Mathf.Approximately(_GroundHeight, value))
                {
                    _GroundHeight = value;
                    ParentSection.MarkGroundChanged();
                }
            }
        }

        /// <summary>
        /// What the tile lets the player see: explored, revealed, hidden by the fog...
        /// </summary>
        public PCTerrainGridTileVisibilityController VisibilityController { get; }

        public PCTerrainGridTileVisibilityController.Visibility CurrentVisibility => VisibilityController.CurrentVisibility;

        /// <summary>
        /// Height a walker stands at on the tile: the ground, or the water surface above it.
        /// </summary>
        public float GameplayHeight => IsWater() && Controller.WaterManager ? Mathf.Max(GroundHeight, Controller.WaterManager.ShallowWaterLevel) : GroundHeight;

        public Vector3 CenterPosition => new Vector3((GlobalIndex_X + 0.5f) * Controller.UnitsPerTile, GameplayHeight, (GlobalIndex_Y + 0.5f) * Controller.UnitsPerTile);
        public Vector3 GroundCenterPosition => new Vector3((GlobalIndex_X + 0.5f) * Controller.UnitsPerTile, GroundHeight, (GlobalIndex_Y + 0.5f) * Controller.UnitsPerTile);

        /// <summary>
        /// The normal of the ground at the tile, from the heights of its neighbours.
        /// </summary>
        public Vector3 GroundNormalVector
        {
            get
            {
                float HeightAt(int dx, int dy) => Controller.GetTile(GlobalIndex_X + dx, GlobalIndex_Y + dy)?.GroundHeight ?? GroundHeight;
                return new Vector3(HeightAt(-1, 0) - HeightAt(1, 0), 2f * Controller.UnitsPerTile, HeightAt(0, -1) - HeightAt(0, 1)).normalized;
            }
        }

        #region Overlay

        public Color LastInteractionTexturePixelColor;
        public bool LastInteractionTexturePixelColorAlphaIsZero = true;
        public int LastInteractionTextureUpdatedAtFrame = -1;
        public EHighlightByEditingModeType HighlightedByEditingMode = EHighlightByEditingModeType.NoHighlight;
        public ClusterHighlightTileCacheData ClusterHighlightCacheData { get; } = new ClusterHighlightTileCacheData();

        #endregion

        /// <summary>
        /// Raised when something asks the camera to look at the tile's billboards.
        /// </summary>
        public event Action<PCTerrainGridTile> EventFocusCameraOnTileBillboardPosition;

        /// <summary>
        /// Raised when a structure comes onto the tile or leaves it.
        /// </summary>
        public event Action<PCTerrainGridTile> EventContentChanged;

        public static bool Exist(PCTerrainGridTile tile) => tile != null;

        public Vector2Int GetLogisticPosition() => new Vector2Int(GlobalIndex_X, GlobalIndex_Y);

        public Vector2Int GetVectorPosition() => GetLogisticPosition();

        #region Ground

        public bool IsWater() => DefinitionAsset && DefinitionAsset.IsWater();

        public bool IsDeepWater() => IsWater() && Controller.WaterManager && GroundHeight <= Controller.WaterManager.DeepWaterLevel;

        public bool IsShallowWater() => IsWater() && !IsDeepWater();

        /// <summary>
        /// Whether a platform stands on the tile; one under construction counts with
        /// <paramref name="includeUnderConstruction"/>, one being demolished with
        /// <paramref name="includeDeconstruction"/>.
        /// </summary>
        public bool IsPlatformTile(bool includeUnderConstruction = true, bool includeDeconstruction = true)
        {
            var platform = Content.TilePlatformStructure.Structure;
            return platform && (includeUnderConstruction || !platform.IsConstructingCommand()) && (includeDeconstruction || !platform.IsDeconstructionCommand());
        }

        public bool IsGroundUnder() => !IsWater();

        /// <summary>
        /// The kind of ground of the tile, under what stands on it.
        /// </summary>
        public PCTileDefinitionAsset GroundDefinitionAsset => DefinitionAsset;

        /// <summary>
        /// Whether a platform on the tile would rest on ground next to it (a diagonal neighbour
        /// counts with <paramref name="includeDiagonals"/>).
        /// </summary>
        public bool IsEnoughCloseToGroundEdgeForPlatform(bool includeDiagonals = true) => IsAtLeastOneGroundOrPlatformNeighbor(includeDiagonals, false);

        /// <summary>
        /// Whether a preview that can be built marked the tile this frame.
        /// </summary>
        public bool CheckIsGoodPlatformBlueprint_AtCurrentFrame() => IsGoodBlueprint && MarkedInBuildingPhaseAtFrame == Time.frameCount;

        public bool IsGroundOrPlatformTile() => !IsWater() || IsPlatformTile();

        /// <summary>
        /// Whether a neighbour of the tile is ground (or a platform, with
        /// <paramref name="includePlatforms"/>); diagonal neighbours count with
        /// <paramref name="includeDiagonals"/>.
        /// </summary>
        public bool IsAtLeastOneGroundOrPlatformNeighbor(bool includeDiagonals, bool includePlatforms)
        {
            var neighbors = includeDiagonals ? GetAllNeighborTiles() : GetHorizontalAndVerticalNeighborTiles();
            return neighbors.Any(t => !t.IsWater() || (includePlatforms && t.IsPlatformTile()));
        }

        /// <summary>
        /// Whether the step between two neighbouring tiles is climbed by a ladder: one of them is a
        /// platform and the height difference is too big to walk.
        /// </summary>
        public static bool IsLadderBetweenTiles(PCTerrainGridTile from, PCTerrainGridTile to)
        {
            return Exist(from) && Exist(to) && (from.IsPlatformTile() || to.IsPlatformTile())
                   && Mathf.Abs(from.GameplayHeight - to.GameplayHeight) > from.Controller.TerrainGridManager.MaxHeightDifferenceAllowingWorkersWalk;
        }

        #endregion

        #region Content

        public bool TryGetStructure(out PCStructureInstance structure)
        {
            structure = Content.TileStructure.Structure;
            return structure;
        }

        public bool TryGetPlatformStructure(out PCStructureInstance structure)
        {
            structure = Content.TilePlatformStructure.Structure;
            return structure;
        }

        /// <summary>
        /// Whether a road joining regions (a bridge or a ladder) stands on the tile; with
        /// <paramref name="includeUnderConstruction"/> false it must be built.
        /// </summary>
        public bool HasRegionConnector(bool includeUnderConstruction = true)
        {
            return TryGetStructure(out var structure) && structure.GetBuildableArchetype() is PCLogisticRoad road && road.IsRegionsConnector()
                   && (includeUnderConstruction || structure.IsBuiltStructure());
        }

        public PCCluster GetClusterOnTile() => Controller.ClusterManager ? Controller.ClusterManager.GetClusterWithTileInRange(this) : null;

        public bool IsTileMarkedInBuildingPhase => ObjectFromTileMarkedInBuildingPhase != null;

        /// <summary>
        /// The preview object taking the tile while a placement is proposed.
        /// </summary>
        public object ObjectFromTileMarkedInBuildingPhase { get; private set; }

        /// <summary>
        /// Marks the tile as taken by the preview (null: free again) and whether the preview can
        /// be built there.
        /// </summary>
        public void MarkTileInBuildingPhase(object markingObject, bool canBuild)
        {
            ObjectFromTileMarkedInBuildingPhase = markingObject;
            IsGoodBlueprint = markingObject != null && canBuild;
            MarkedInBuildingPhaseAtFrame = Time.frameCount;
        }

        /// <summary>
        /// The neighbours that a platform proposed on the tile would reach by a ladder: ground
        /// tiles higher or lower than a walk allows.
        /// </summary>
        public List<PCTerrainGridTile> ProposedConnectionsToNeighborTilesAtDifferentHeight { get; } = new List<PCTerrainGridTile>();

        public void RefreshProposedConnectionsToNeighborTilesAtDifferentHeight()
        {
            ProposedConnectionsToNeighborTilesAtDifferentHeight.Clear();
            ProposedConnectionsToNeighborTilesAtDifferentHeight.AddRange(GetHorizontalAndVerticalNeighborTiles().Where(t => !t.IsWater()
                && Mathf.Abs(t.GameplayHeight - GameplayHeight) > Controller.TerrainGridManager.MaxHeightDifferenceAllowingWorkersWalk));
        }

        #endregion

        #region Regions and fog

        public bool IsInClosedTerrain() => Controller.TerrainRegionAvailabilityController.IsTerrainClosed(ClosedTerrainID);

        public bool IsHiddenInFogOfWar => CurrentVisibility == PCTerrainGridTileVisibilityController.Visibility.Hidden
                                          || CurrentVisibility == PCTerrainGridTileVisibilityController.Visibility.LockedInFog;

        public bool IsNotHiddenInFogOfWar => !IsHiddenInFogOfWar;

        /// <summary>
        /// Whether the tile is on a region the districts reach: its land region holds a district,
        /// or (with <paramref name="includeWater"/>) it is water by the shore of such a region.
        /// </summary>
        public bool IsOnAvailableRegion(bool includeWater = true, bool includeClosedTerrain = false)
        {
            if (!includeClosedTerrain && IsInClosedTerrain())
            {
                return false;
            }
            var regions = Controller.TerrainRegionAvailabilityController;
            return IsWater() ? includeWater && regions.IsWaterReachingAvailableRegion(this) : regions.IsRegionAvailable(RegionAvailabilityID);
        }

        /// <summary>
        /// Whether the tile can be reached from <paramref name="fromTile"/>: both on the same land
        /// region, or (with <paramref name="includeWater"/>) on water by it.
        /// </summary>
        public bool IsOnAvailableRegion(PCTerrainGridTile fromTile, bool includeWater = false)
        {
            if (!Exist(fromTile))
            {
                return false;
            }
            if (IsWater() || fromTile.IsWater())
            {
                return includeWater || HasRegionConnector() || fromTile.HasRegionConnector();
            }
            return RegionAvailabilityID == fromTile.RegionAvailabilityID || HasRegionConnector() || fromTile.HasRegionConnector();
        }

        /// <summary>
        /// Whether the tile's land lies on a region the districts reach, however high it is.
        /// </summary>
        public bool IsHighRegionAvailable(bool includeWater = false) => IsOnAvailableRegion(includeWater);

        public bool IsDeepWaterReachable() => IsDeepWater() && Controller.TerrainRegionAvailabilityController.IsWaterReachingAvailableRegion(this);

        #endregion

        #region Neighbours

        /// <summary>
        /// The tiles at the given offsets from this one (null where the grid ends).
        /// </summary>
        public PCTerrainGridTile[] GetNeighborTiles(params (int x, int y)[] offsets)
        {
            return offsets.Select(o => Controller.GetTile(GlobalIndex_X + o.x, GlobalIndex_Y + o.y)).ToArray();
        }

        public List<PCTerrainGridTile> GetHorizontalAndVerticalNeighborTiles()
        {
            return GetNeighborTiles((-1, 0), (1, 0), (0, -1), (0, 1)).Where(Exist).ToList();
        }

        public IEnumerable<PCTerrainGridTile> GetAllNeighborTiles()
        {
            return GetNeighborTiles((-1, 0), (1, 0), (0, -1), (0, 1), (-1, -1), (-1, 1), (1, -1), (1, 1)).Where(Exist);
        }

        #endregion

        #region Overlay pixel

        /// <summary>
        /// Sets the tile's overlay colour. With <paramref name="updateOnlyHighlightedTiles"/> a
        /// tile no editing mode highlights is left as it is; with
        /// <paramref name="checkIsClearColor"/> a clear colour is not written over a clear
        /// pixel. Returns whether the pixel changed.
        /// </summary>
        public bool TryUpdateInteractionPixel(Color color, bool updateOnlyHighlightedTiles = true, bool checkIsClearColor = true, int updateFrameChecked = -1)
        {
            if (updateOnlyHighlightedTiles && HighlightedByEditingMode == EHighlightByEditingModeType.NoHighlight)
            {
                return false;
            }
            if (checkIsClearColor && color.a.IsAlmostZero() && LastInteractionTexturePixelColorAlphaIsZero)
            {
                return false;
            }
            if (updateFrameChecked >= 0 && LastInteractionTextureUpdatedAtFrame == updateFrameChecked && LastInteractionTexturePixelColor == color)
            {
                return false;
            }
            if (LastInteractionTexturePixelColor == color)
            {
                return false;
            }
            ParentSection.OnInteractionTextureWillBeChanged();
            LastInteractionTexturePixelColor = color;
            LastInteractionTexturePixelColorAlphaIsZero = color.a.IsAlmostZero();
            LastInteractionTextureUpdatedAtFrame = Time.frameCount;
            ParentSection.InteractionTexturePixelsForSelection.Add(this);
            ParentSection.OnInteractionTextureChanged();
            return true;
        }

        /// <summary>
        /// Clears the tile's overlay colour and its editing-mode highlight, if it has a colour.
        /// </summary>
        public void TryClearInteractionPixel()
        {
            TryUpdateInteractionPixel(new Color(0f, 0f, 0f, 0f), false, true);
            HighlightedByEditingMode = EHighlightByEditingModeType.NoHighlight;
        }

        /// <summary>
        /// Clears the tile's overlay colour whatever it was.
        /// </summary>
        public void ClearInteractionPixel()
        {
            TryUpdateInteractionPixel(new Color(0f, 0f, 0f, 0f), false, false);
            HighlightedByEditingMode = EHighlightByEditingModeType.NoHighlight;
        }

        /// <summary>
        /// Shows the district colour cached for the tile, unless it was set this frame already.
        /// </summary>
        public void TryUpdateClusterInteractionPixelWithAllChecks(int frame)
        {
            TryUpdateInteractionPixel(ClusterHighlightCacheData.InteractionPixelColor, false, false, frame);
        }

        #endregion

        public override string ToString() => $"Tile ({GlobalIndex_X}, {GlobalIndex_Y})";
    }
}
