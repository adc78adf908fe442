using System;
using System.Collections.Generic;
using PC.WorldView;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// The grid's settings, read from data/: the island map (rows of tile keys and the legend
    /// naming the tile definition, closed terrain and deposit of each key), the tile size, the
    /// colours of the grid overlay and of highlighted buildings, and the icons and effects the
    /// world view shows on the grid. It also feeds the overlay material with its textures, ranges
    /// and lines.
    /// </summary>
    public class PCTerrainGridManager : PCManagerWithState<PCTerrainGridManagerState>
    {
        /// <summary>
        /// One key of the map: the tile it places, the closed terrain the tile belongs to (0 is
        /// open from the start) and the deposit building, the deposit spawner or the building a
        /// new game places on it, if any: built, or under construction with its materials taken
        /// from the stock, and worked by that many of the settlers.
        /// </summary>
        [Serializable]
        public class MapKey
        {
            public string Key;
            public PCTileDefinitionAsset Tile;
            public int TerrainID;
            public PCBuilding Deposit;
            public PCResourceDepositSpawnerAsset Spawner;
            public PCBuilding Building;
            public bool UnderConstruction;
            public int Workers;
        }

        #region Map

        /// <summary>
        /// The island, one string a row of tiles from y = 0 up, one character a tile.
        /// </summary>
        public List<string> MapRows = new List<string>();
        public List<MapKey> MapKeys = new List<MapKey>();
        public int UnitsPerTile = 2;
        public float LegacyWorldRescaler = 1f;
        public float MaxHeightDifferenceAllowingWorkersWalk = 1f;
        public float BridgeHeightAboveWater = 0.5f;
        public LayerMask MainSelectionMask;
        public LayerMask CitizenClimbAndWalkGroundMask;
        public LayerMask CitizenLadderClimbGroundMask;
        public PCWaterManager WaterManager;
        public PCBuildingManager BuildingManager;

        #endregion

        #region Day

        public float DayDurationInSeconds;
        public Vector3 SunRotationAxis = Vector3.right;
        public List<Material> TimeBasedMaterials = new List<Material>();

        #endregion

        #region Grid overlay

        public Material TerrainGridMaterialToUpdate_Runtime;
        public bool CountRangesFromHalfTile = true;
        public List<PCTerrainGridColorDefinition> ColorSwatches = new List<PCTerrainGridColorDefinition>();
        public bool DoUpdateColorSwatchTexture;
        public PCTerrainGridColorDefinition BuildingAvailableTile = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition BuildingAvailableButNoMaterialsTile = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition BuildingUnavailableTile = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition BuildingServiceReadyToSet = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition BuildingServiceSelected = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition RoadAvailableToDeconstructTile = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition RoadUnavailableToDeconstructTile = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition NoRoadToDeconstructTile = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeAvailableToSet = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeAvailableToSetButCollideWithAnother = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeAvailableToSetHighlightedAnother = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeAvailableHighlighted = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeAvailableSelected = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeInView = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeUnavailableToSet = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeUnavailableBecauseOfEmptyArea = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeUnavailableBecauseOfEmptyDepositHighlighted = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositGroupRangeUnavailableBecauseOfEmptyDepositSelected = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition ElectricityViewRangeGeneratorBuilding = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition ElectricityViewRangeConnectedBuilding = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition ElectricityViewRangeUnconnectedBuilding = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition ElectricityViewRangeRelatedBuilding = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition WarehouseBlueprintRangeColorIndex = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition WarehouseRangeHighlightedColorIndex = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition WarehouseRangeSelectedColorIndex = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition InactiveWarehouseRangeSelectedColorIndex = new PCTerrainGridColorDefinition();

        #endregion

        #region Buildings' looks

        public PCTerrainGridColorDefinition BuildingDefaultStateView = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition BuildingConstructionStateView = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition BuildingWarningStateView = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition BuildingHighlightedByRange = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositsViewAvailableAndHighlightedBuilding = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositsViewAvailableBuildingButCollideWithNewToSet = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositsViewUnavailableAndHighlightedBuilding = new PCTerrainGridColorDefinition();
        public PCTerrainGridColorDefinition DepositsViewUnavailableBuilding = new PCTerrainGridColorDefinition();
        public Color BuildingServiceIconColor = Color.white;
        public Vector2 BillboardLabelOffset;
        public PCBillboardsIcons BillboardIconsCollection;
        public Sprite ApproachingIcon;
        public Sprite RepeatableIcon;
        public Sprite PointOfInterestIcon;
        public Sprite PointOfInterestQuestIcon;
        public Sprite DefaultDeconstructionIcon;
        public Sprite ResourceGatheringWorkforceIcon;
        public Sprite DerelictResourceGatheringWorkforceIcon;
        public Sprite ManagingCollectionAreaIcon;
        public GameObject BuildingRoadEffectObject;
        public GameObject BuildingStructureEffectObject;
        public GameObject DemountingEffectObject;
        public GameObject GatheringResourcesEffectObject;
        public GameObject SpawnBuildingEffectObject;
        public GameObject POIEffectObject;

        #endregion

        private static readonly int RangesCountID = Shader.PropertyToID("_RangesCount");
        private static readonly int LinesCountID = Shader.PropertyToID("_LinesCount");

        /// <summary>
        /// The side of the square map, in tiles.
        /// </summary>
        public int TerrainSize => Mathf.Max(MapRows.Count, MapRows.Count > 0 ? MapRows[0].Length : 0);

        /// <summary>
        /// The ranges the overlay draws (x, z, radius in tiles, colour index); only the first
        /// <see cref="GridMaterialRangesCount"/> count.
        /// </summary>
        public Vector4[] GridMaterialRanges { get; private set; } = Array.Empty<Vector4>();
        public int GridMaterialRangesCount { get; private set; }

        /// <summary>
        /// The lines the overlay draws (start and end x, z) and their colours.
        /// </summary>
        public Vector4[] GridMaterialLines { get; private set; } = Array.Empty<Vector4>();
        public Vector4[] GridMaterialLinesColors { get; private set; } = Array.Empty<Vector4>();
        public int GridMaterialLinesCount { get; private set; }

        /// <summary>
        /// Makes the random rotation of a structure placed at the given position repeatable.
        /// </summary>
        public static void SetRandomSeedForStructureRotation(Vector3 position, int salt)
        {
            UnityEngine.Random.InitState(Mathf.RoundToInt(position.x) * 73856093 ^ Mathf.RoundToInt(position.z) * 19349663 ^ salt);
        }

        /// <summary>
        /// The map key of the given character, or null.
        /// </summary>
        public MapKey GetMapKey(char key) => MapKeys.Find(k => !string.IsNullOrEmpty(k.Key) && k.Key[0] == key);

        /// <summary>
        /// The tiles of the map where a new game places a deposit building, with the building.
        /// </summary>
        public IEnumerable<(Vector2Int Position, PCBuilding Deposit)> GetDepositSpots() => GetSpots(key => key.Deposit, key => key.Deposit);

        /// <summary>
        /// The tiles of the map where a new game places a deposit spawner, with its kind.
        /// </summary>
        public IEnumerable<(Vector2Int Position, PCResourceDepositSpawnerAsset Spawner)> GetSpawnerSpots() => GetSpots(key => key.Spawner, key => key.Spawner);

        /// <summary>
        /// The tiles of the map where a new game places a building, with their map keys.
        /// </summary>
        public IEnumerable<(Vector2Int Position, MapKey Key)> GetBuildingSpots() => GetSpots(key => key.Building, key => key);

        private IEnumerable<(Vector2Int, T)> GetSpots<T>(Func<MapKey, UnityEngine.Object> content, Func<MapKey, T> value)
        {
            for (int y = 0; y < MapRows.Count; y++)
            {
                for (int x = 0; x < MapRows[y].Length; x++)
                {
                    var key = GetMapKey(MapRows[y][x]);
                    if (key != null && content(key))
                    {
                        yield return (new Vector2Int(x, y), value(key));
                    }
                }
            }
        }

        /// <summary>
        /// Opens the closed terrains of the map that are open from the start.
        /// </summary>
        public void SetUpNewGame()
        {
            ResetState();
            GetState().UnlockedTerrains.Add(0);
        }

        #region Grid material

        public void SetGridMaterialTexture(int propertyID, Texture texture)
        {
            if (TerrainGridMaterialToUpdate_Runtime)
            {
                TerrainGridMaterialToUpdate_Runtime.SetTexture(propertyID, texture);
            }
        }

        public void SetGridMaterialTextureOffset(int propertyID, Vector2 offset)
        {
            if (TerrainGridMaterialToUpdate_Runtime)
            {
                TerrainGridMaterialToUpdate_Runtime.SetTextureOffset(propertyID, offset);
            }
        }

        public void SetGridMaterialTextureScale(int propertyID, Vector2 scale)
        {
            if (TerrainGridMaterialToUpdate_Runtime)
            {
                TerrainGridMaterialToUpdate_Runtime.SetTextureScale(propertyID, scale);
            }
        }

        public void SetGridMaterialVector(int propertyID, Vector4 value)
        {
            if (TerrainGridMaterialToUpdate_Runtime)
            {
                TerrainGridMaterialToUpdate_Runtime.SetVector(propertyID, value);
            }
        }

        public void SetGridMaterialInt(int propertyID, int value)
        {
            if (TerrainGridMaterialToUpdate_Runtime)
            {
                TerrainGridMaterialToUpdate_Runtime.SetFloat(propertyID, value);
            }
        }

        /// <summary>
        /// Hands the overlay the ranges to draw; a count of 0 clears them.
        /// </summary>
        public void UpdateGridMaterialRangesArray(Vector4[] ranges, int count)
        {
            GridMaterialRanges = ranges == null ? Array.Empty<Vector4>() : (Vector4[])ranges.Clone();
            GridMaterialRangesCount = ranges == null ? 0 : count;
            SetGridMaterialInt(RangesCountID, GridMaterialRangesCount);
        }

        /// <summary>
        /// Hands the overlay the lines to draw and their colours; a count of 0 clears them.
        /// </summary>
        public void UpdateGridMaterialLinesArray(Vector4[] lines, Vector4[] colors, int count)
        {
            GridMaterialLines = lines == null ? Array.Empty<Vector4>() : (Vector4[])lines.Clone();
            GridMaterialLinesColors = colors == null ? Array.Empty<Vector4>() : (Vector4[])colors.Clone();
            GridMaterialLinesCount = lines == null ? 0 : count;
            SetGridMaterialInt(LinesCountID, GridMaterialLinesCount);
        }

        /// <summary>
        /// Hands the overlay the colour of each swatch, by index.
        /// </summary>
        public void UpdateColorSwatchTexture()
        {
            if (!TerrainGridMaterialToUpdate_Runtime)
            {
                return;
            }
            foreach (var swatch in ColorSwatches)
            {
                TerrainGridMaterialToUpdate_Runtime.SetColor(Shader.PropertyToID("_ColorSwatch" + swatch.ColorIndex), swatch.Color);
            }
        }

        #endregion
    }
}
