using System;
using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The districts, read from data/ (their names, colours, the smallest district, where the first
    /// one stands and the looks of walls). A new game founds the first district; a district is the
    /// land reached from its centre without crossing a wall, so walls applied across a district
    /// split it and a wall taken away joins the districts on its sides.
    /// </summary>
    public class PCClusterManager : PCManagerWithState<PCClusterManagerState>
    {
        /// <summary>
        /// Tiles found by a flood of the grid, and the district they were found for.
        /// </summary>
        public class CalculatedClusterData : IClusterData
        {
            private readonly PCCluster Cluster;

            public CalculatedClusterData(HashSet<PCTerrainGridTile> tiles, PCCluster cluster)
            {
                Tiles = tiles;
                Cluster = cluster;
            }

            public HashSet<PCTerrainGridTile> Tiles { get; }

            public PCCluster GetCluster() => Cluster;
        }

        public List<string> ClusterNames = new List<string>();
        public List<int> ClusterColorIndexes = new List<int>();
        public int MinimumClusterTiles = 4;
        public Vector2Int StartingClusterTile;

        /// <summary>
        /// How far the fog clears around a new district's centre, in tiles.
        /// </summary>
        public int RevealRange = 8;
        public PCBuildingManager BuildingManager;

        #region Looks

        public GameObject VisualWallBetweenTilesPrefab;
        public GameObject VisualWallPointPrefab;
        public Material BuildingWallNeutralMaterial;
        public Material BuildingWallPositiveMaterial;
        public Material BuildingWallNegativeMaterial;
        public Material BuildingWallToRemoveMaterial;
        public Material BuildingWallPointMaterial;
        public Material WallDefaultMaterial;
        public Material WallClusterViewMaterial;

        #endregion

        private PCClustersDivider NewClustersDivider;
        private int CreatedClustersCount;

        /// <summary>
        /// The tiles of the last <see cref="RecalculateAreaClusterTiles"/>.
        /// </summary>
        public IClusterData CurrentlyCalculatedCluster { get; private set; }

        private PCTerrainGridController Grid => PCTerrainGridController.Instance;

        /// <summary>
        /// Sets up a new game: no districts but the first one, founded on the starting tile.
        /// Returns it.
        /// </summary>
        public PCCluster SetUpNewGame()
        {
            foreach (var cluster in GetState().Clusters.ToList())
            {
                cluster.Dispose();
            }
            var state = GetState();
            state.Clusters.Clear();
            state.ClustersDividers.Clear();
            state.FirstClusterActivated = false;
            NewClustersDivider = null;
            CreatedClustersCount = 0;
            if (BuildingManager)
            {
                BuildingManager.GetState().EventBuildingInstanceCreated -= OnBuildingInstanceCreated;
                BuildingManager.GetState().EventBuildingInstanceCreated += OnBuildingInstanceCreated;
            }
            var startTile = Grid ? Grid.GetTile(StartingClusterTile) : null;
            return startTile != null ? CreateCluster(startTile) : null;
        }

        public List<PCCluster> GetClusters() => GetState().Clusters;

        public PCCluster GetClusterWithTileInRange(PCTerrainGridTile tile) => tile == null ? null : GetState().Clusters.FirstOrDefault(c => c && c.Tiles.Contains(tile));

        #region Tiles

        public bool IsWallBetweenTiles(PCTerrainGridTile tile, PCTerrainGridTile otherTile) =>
            tile != null && otherTile != null && tile.ClusterWalls.Any(w => w && w.IsWallBetween(tile, otherTile));

        /// <summary>
        /// Whether the tile lies on land a district was founded on.
        /// </summary>
        public bool IsTileOnAvailableRegion(PCTerrainGridTile tile) => tile != null && Grid && Grid.TerrainRegionAvailabilityController.IsRegionAvailable(tile.RegionAvailabilityID);

        public bool AreTilesInSameClusterOrRegion(PCTerrainGridTile tile, PCTerrainGridTile otherTile)
        {
            var cluster = GetClusterWithTileInRange(tile);
            var otherCluster = GetClusterWithTileInRange(otherTile);
            return cluster || otherCluster ? cluster == otherCluster : tile.RegionAvailabilityID == otherTile.RegionAvailabilityID;
        }

        /// <summary>
        /// For a neighbour of new platform tiles that has no district or region (water), takes them
        /// from the nearest land tile next to it that is not part of the platform.
        /// </summary>
        public void IfNeededTryFixClosestClusterAndRegion(IEnumerable<PCTerrainGridTile> platformTiles, PCTerrainGridTile tile, ref PCCluster cluster, ref int regionID)
        {
            if (cluster && regionID > 0)
            {
                return;
            }
            var platform = new HashSet<PCTerrainGridTile>(platformTiles ?? Enumerable.Empty<PCTerrainGridTile>());
            var land = tile.GetHorizontalAndVerticalNeighborTiles().FirstOrDefault(n => !platform.Contains(n) && n.IsGroundOrPlatformTile());
            if (land == null)
            {
                return;
            }
            if (!cluster)
            {
                cluster = GetClusterWithTileInRange(land);
            }
            if (regionID <= 0)
            {
                regionID = land.RegionAvailabilityID;
            }
        }

        /// <summary>
        /// The land and platform tiles reached from the start without crossing a wall (or one of
        /// the extra walls), inside the box when one is given, leaving out the excluded tiles.
        /// </summary>
        private HashSet<PCTerrainGridTile> Flood(PCTerrainGridTile start, ICollection<PCTerrainGridTile> excluded, ICollection<WallBetweenTwoTilesStruct> extraWalls,
            (int xMin, int yMin, int xMax, int yMax)? box = null, bool crossWalls = false)
        {
            var tiles = new HashSet<PCTerrainGridTile>();
            if (start == null || !start.IsGroundOrPlatformTile() || (excluded != null && excluded.Contains(start)))
            {
                return tiles;
            }
            var queue = new Queue<PCTerrainGridTile>();
            tiles.Add(start);
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var tile = queue.Dequeue();
                foreach (var neighbor in tile.GetHorizontalAndVerticalNeighborTiles())
                {
                    if (tiles.Contains(neighbor) || !neighbor.IsGroundOrPlatformTile() || (excluded != null && excluded.Contains(neighbor))
                        || (box.HasValue && (neighbor.GlobalIndex_X < box.Value.xMin || neighbor.GlobalIndex_X > box.Value.xMax
                                         || neighbor.GlobalIndex_Y < box.Value.yMin || neighbor.GlobalIndex_Y > box.Value.yMax))
                        || (!crossWalls && IsWallBetweenTiles(tile, neighbor)) || (extraWalls != null && extraWalls.Contains(new WallBetweenTwoTilesStruct(tile, neighbor, null))))
                    {
                        continue;
                    }
                    tiles.Add(neighbor);
                    queue.Enqueue(neighbor);
                }
            }
            return tiles;
        }

        /// <summary>
        /// Floods the grid from the tile inside the box (its bounds included), leaving out the
        /// excluded tiles, and keeps the result in <see cref="CurrentlyCalculatedCluster"/>; false
        /// when nothing was reached. With <paramref name="stopAtWalls"/> false, walls are crossed.
        /// </summary>
        public bool RecalculateAreaClusterTiles(Vector2Int start, int xMin, int yMin, int xMax, int yMax, HashSet<PCTerrainGridTile> excluded, bool stopAtWalls)
        {
            var startTile = Grid ? Grid.GetTile(start) : null;
            var tiles = Flood(startTile, excluded, null, (xMin, yMin, xMax, yMax), !stopAtWalls);
            CurrentlyCalculatedCluster = new CalculatedClusterData(tiles, GetClusterWithTileInRange(startTile));
            return tiles.Count > 0;
        }

        /// <summary>
        /// The parts each district touched by the given walls would fall into with them.
        /// </summary>
        public List<IClusterData> GetClusterPartsWithWalls(ICollection<WallBetweenTwoTilesStruct> walls)
        {
            var parts = new List<IClusterData>();
            var clusters = walls.SelectMany(w => new[] { GetClusterWithTileInRange(w.LeftOrBottomTile), GetClusterWithTileInRange(w.RightOrTopTile) })
                .Where(c => c).Distinct();
            foreach (var cluster in clusters)
            {
                var left = new HashSet<PCTerrainGridTile>(cluster.Tiles);
                while (left.Count > 0)
                {
                    var part = Flood(left.First(), null, walls);
                    part.IntersectWith(cluster.Tiles);
                    if (part.Count == 0)
                    {
                        part.Add(left.First());
                    }
                    left.ExceptWith(part);
                    parts.Add(new CalculatedClusterData(part, cluster));
                }
            }
            return parts;
        }

        #endregion

        #region Districts

        private PCCluster CreateCluster(PCTerrainGridTile centerTile)
        {
            var state = GetState();
            int number = CreatedClustersCount++;
            int colorIndex = ClusterColorIndexes.Count > 0 ? ClusterColorIndexes[number % ClusterColorIndexes.Count] : number;
            string nameKey = ClusterNames.Count > 0 ? ClusterNames[number % ClusterNames.Count] : "District " + (number + 1);
            var cluster = PCCluster.Create(centerTile, colorIndex, nameKey, BuildingManager);
            cluster.EventNonSerializedClusterActiveChanged += OnClusterActiveChanged;
            state.Clusters.Add(cluster);
            if (Grid)
            {
                Grid.TerrainRegionAvailabilityController.SetRegionAvailable(centerTile.RegionAvailabilityID, true);
            }
            cluster.Tiles.UnionWith(Flood(centerTile, state.Clusters.Where(c => c != cluster).SelectMany(c => c.Tiles).ToList(), null));
            PCTerrainGridTileVisibilityController.RegisterVisibilityObserver(RevealRange, centerTile.GetLogisticPosition(), null, null);
            cluster.RefreshActive();
            state.RaiseClusterCreated(cluster);
            state.RaiseTilesInClusterRangeChanged(cluster);
            return cluster;
        }

        private void RemoveCluster(PCCluster cluster, PCCluster mergedInto)
        {
            var state = GetState();
            state.Clusters.Remove(cluster);
            cluster.EventNonSerializedClusterActiveChanged -= OnClusterActiveChanged;
            if (mergedInto && cluster.ClusterCitizenManager)
            {
                var citizensPerTribe = cluster.ClusterCitizenManager.Tribes
                    .Select(t => Tuple.Create(t, cluster.ClusterCitizenManager.GetCitizenOfTribeCount(t, false))).ToList();
                cluster.ClusterCitizenManager.TransferCitizens(mergedInto, citizensPerTribe);
            }
            state.RaiseClusterRemoved(cluster);
            cluster.Dispose();
        }

        /// <summary>
        /// Works the districts out again after walls changed: each district keeps the land it
        /// reaches from its centre; a district whose centre another one reaches joins it; land
        /// cut off from a district becomes a district of its own when big enough.
        /// </summary>
        public void RecalculateClusters()
        {
            var state = GetState();
            var assigned = new HashSet<PCTerrainGridTile>();
            var before = state.Clusters.ToDictionary(c => c, c => new HashSet<PCTerrainGridTile>(c.Tiles));
            foreach (var cluster in state.Clusters.ToList())
            {
                if (assigned.Contains(cluster.CenterTile))
                {
                    RemoveCluster(cluster, state.Clusters.FirstOrDefault(c => c.Tiles.Contains(cluster.CenterTile)));
                    continue;
                }
                var tiles = Flood(cluster.CenterTile, assigned, null);
                cluster.Tiles.Clear();
                cluster.Tiles.UnionWith(tiles);
                assigned.UnionWith(tiles);
            }
            var cutOff = new HashSet<PCTerrainGridTile>(before.Values.SelectMany(t => t).Where(t => !assigned.Contains(t)));
            while (cutOff.Count > 0)
            {
                var part = Flood(cutOff.First(), assigned, null);
                part.IntersectWith(cutOff);
                if (part.Count == 0)
                {
                    part.Add(cutOff.First());
                }
                cutOff.ExceptWith(part);
                if (part.Count >= MinimumClusterTiles)
                {
                    var center = part.OrderBy(t => part.Sum(o => Mathf.Abs(o.GlobalIndex_X - t.GlobalIndex_X) + Mathf.Abs(o.GlobalIndex_Y - t.GlobalIndex_Y))).First();
                    var cluster = CreateCluster(center);
                    assigned.UnionWith(cluster.Tiles);
                }
            }
            foreach (var cluster in state.Clusters)
            {
                if (before.TryGetValue(cluster, out var tiles) && !tiles.SetEquals(cluster.Tiles))
                {
                    state.RaiseTilesInClusterRangeChanged(cluster);
                }
                cluster.RefreshActive();
            }
            state.RaiseClustersStateChanged();
        }

        private void OnClusterActiveChanged(PCCluster cluster)
        {
            if (cluster.Active)
            {
                GetState().FirstClusterActivated = true;
            }
            GetState().RaiseClustersStateChanged();
        }

        private void OnBuildingInstanceCreated(PCBuildingInstance building)
        {
            foreach (var cluster in GetState().Clusters)
            {
                cluster.RefreshActive();
            }
        }

        #endregion

        #region Dividers

        /// <summary>
        /// The divider being drawn, made when there is none.
        /// </summary>
        public PCClustersDivider GetNewClustersDivider()
        {
            if (!NewClustersDivider)
            {
                NewClustersDivider = PCClustersDivider.Create(this);
            }
            return NewClustersDivider;
        }

        /// <summary>
        /// Lets go of the divider being drawn; one that was never applied is dropped.
        /// </summary>
        public void ReleaseNewClustersDivider()
        {
            if (NewClustersDivider && NewClustersDivider.WallSegments.Count == 0)
            {
                Destroy(NewClustersDivider);
            }
            NewClustersDivider = null;
        }

        public void OnDividerApplied(PCClustersDivider divider)
        {
            var state = GetState();
            if (divider.WallSegments.Count > 0 && !state.ClustersDividers.Contains(divider))
            {
                state.ClustersDividers.Add(divider);
            }
            foreach (var wall in divider.WallSegments)
            {
                state.RaiseClusterWallCreated(wall);
            }
            RecalculateClusters();
        }

        public void OnDividerEmptied(PCClustersDivider divider)
        {
            GetState().ClustersDividers.Remove(divider);
            if (divider != NewClustersDivider)
            {
                Destroy(divider);
            }
        }

        public void OnWallRemoved(PCClusterWall wall)
        {
            GetState().RaiseClusterWallRemoved(wall);
            RecalculateClusters();
        }

        #endregion
    }
}
