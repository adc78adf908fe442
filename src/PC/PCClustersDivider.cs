using System;
using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A line of district walls. While it is drawn, its points are tile corners (the top right
    /// corner of each tile in <see cref="DividingTiles"/>) joined along the tile edges; the edges
    /// between land tiles become the wall segments. Applied, it stands as walls and the districts
    /// it cuts through split.
    /// </summary>
    public class PCClustersDivider : ScriptableObject
    {
        private readonly List<List<WallBetweenTwoTilesStruct>> SegmentsByPoint = new List<List<WallBetweenTwoTilesStruct>>();
        private readonly List<WallBetweenTwoTilesStruct> AddedSegments = new List<WallBetweenTwoTilesStruct>();
        private PCClusterManager Manager;

        public List<PCTerrainGridTile> DividingTiles { get; } = new List<PCTerrainGridTile>();

        /// <summary>
        /// The edges the divider would wall: its points' lines and the proposed next line.
        /// </summary>
        public List<WallBetweenTwoTilesStruct> WallBetweenTwoTilesList { get; } = new List<WallBetweenTwoTilesStruct>();

        /// <summary>
        /// The walls standing since the divider was applied.
        /// </summary>
        public List<PCClusterWall> WallSegments { get; } = new List<PCClusterWall>();

        public bool CanAddProposedEndTile { get; private set; } = true;

        /// <summary>
        /// Whether the drawn walls already cut a district in two, so the divider can be finished.
        /// </summary>
        public bool ShouldBeFinishedBecauseEndOfRegion { get; private set; }

        /// <summary>
        /// The part of a district the drawn walls would cut off too small to be a district.
        /// </summary>
        public IClusterData InvalidCluster { get; private set; }

        public bool IsInvalidCluster => InvalidCluster != null && InvalidCluster.Tiles.Count > 0;

        public event Action<PCClustersDivider> EventInvalidClustersTilesChanged;

        public static PCClustersDivider Create(PCClusterManager manager)
        {
            var divider = CreateInstance<PCClustersDivider>();
            divider.name = "ClustersDivider";
            divider.Manager = manager;
            return divider;
        }

        #region Segments

        /// <summary>
        /// Whether a wall may stand on the edge: two neighbouring tiles, not both water, with no
        /// wall there yet.
        /// </summary>
        public bool CanCreateWallSegment(WallBetweenTwoTilesStruct segment)
        {
            var a = segment.LeftOrBottomTile;
            var b = segment.RightOrTopTile;
            return a != null && b != null
                   && Mathf.Abs(a.GlobalIndex_X - b.GlobalIndex_X) + Mathf.Abs(a.GlobalIndex_Y - b.GlobalIndex_Y) == 1
                   && !(a.IsWater() && b.IsWater())
                   && !Manager.IsWallBetweenTiles(a, b)
                   && !WallBetweenTwoTilesList.Contains(segment);
        }

        public bool TryAddWallBetweenTwoTilesList(WallBetweenTwoTilesStruct segment)
        {
            if (!CanCreateWallSegment(segment))
            {
                return false;
            }
            AddedSegments.Add(segment);
            WallBetweenTwoTilesList.Add(segment);
            return true;
        }

        /// <summary>
        /// The edges along the line from the corner of one tile to the corner of another, first
        /// along x, then along y; edges that can't hold a wall are left out.
        /// </summary>
        private List<WallBetweenTwoTilesStruct> GetSegmentsBetweenCorners(PCTerrainGridTile from, PCTerrainGridTile to)
        {
            var grid = PCTerrainGridController.Instance;
            var segments = new List<WallBetweenTwoTilesStruct>();
            int x = from.GlobalIndex_X, y = from.GlobalIndex_Y;
            void TryAdd(PCTerrainGridTile a, PCTerrainGridTile b)
            {
                if (a == null || b == null)
                {
                    return;
                }
                var segment = new WallBetweenTwoTilesStruct(a, b, null);
                if (!segments.Contains(segment) && !(a.IsWater() && b.IsWater()) && !Manager.IsWallBetweenTiles(a, b))
                {
                    segments.Add(segment);
                }
            }
            while (x != to.GlobalIndex_X)
            {
                int step = Math.Sign(to.GlobalIndex_X - x);
                int edgeX = step > 0 ? x + 1 : x;
                TryAdd(grid.GetTile(edgeX, y), grid.GetTile(edgeX, y + 1));
                x += step;
            }
            while (y != to.GlobalIndex_Y)
            {
                int step = Math.Sign(to.GlobalIndex_Y - y);
                int edgeY = step > 0 ? y + 1 : y;
                TryAdd(grid.GetTile(x, edgeY), grid.GetTile(x + 1, edgeY));
                y += step;
            }
            return segments;
        }

        private void RebuildWallList(IEnumerable<WallBetweenTwoTilesStruct> proposal)
        {
            WallBetweenTwoTilesList.Clear();
            WallBetweenTwoTilesList.AddRange(AddedSegments);
            foreach (var segment in SegmentsByPoint.SelectMany(s => s).Concat(proposal ?? Enumerable.Empty<WallBetweenTwoTilesStruct>()))
            {
                if (!WallBetweenTwoTilesList.Contains(segment))
                {
                    WallBetweenTwoTilesList.Add(segment);
                }
            }
        }

        #endregion

        #region Points

        public bool TryAddDividingPoint(PCTerrainGridTile tile)
        {
            if (tile == null || DividingTiles.Contains(tile) || !CanAddProposedEndTile)
            {
                return false;
            }
            SegmentsByPoint.Add(DividingTiles.Count > 0 ? GetSegmentsBetweenCorners(DividingTiles[DividingTiles.Count - 1], tile) : new List<WallBetweenTwoTilesStruct>());
            DividingTiles.Add(tile);
            RebuildWallList(null);
            return true;
        }

        public bool RemoveLastDividingPoint()
        {
            if (DividingTiles.Count == 0)
            {
                return false;
            }
            DividingTiles.RemoveAt(DividingTiles.Count - 1);
            SegmentsByPoint.RemoveAt(SegmentsByPoint.Count - 1);
            RebuildWallList(null);
            return true;
        }

        public bool CanRecalculateTilesForWallGroups() => DividingTiles.Count > 0;

        /// <summary>
        /// Works out the walls with the proposed next point: whether it can be added (no part of a
        /// district too small to stand alone), whether the walls already cut a district in two, and
        /// the part that would be too small.
        /// </summary>
        public void RecalculateTilesForWallGroups(PCTerrainGridTile proposedTile, PCTerrainGridTile clusterEdgeTile)
        {
            var last = DividingTiles.Count > 0 ? DividingTiles[DividingTiles.Count - 1] : null;
            var proposal = last != null && proposedTile != null && proposedTile != last
                ? GetSegmentsBetweenCorners(last, proposedTile)
                : new List<WallBetweenTwoTilesStruct>();
            RebuildWallList(proposal);
            var parts = Manager.GetClusterPartsWithWalls(WallBetweenTwoTilesList);
            var tooSmall = parts.Where(p => p.Tiles.Count < Manager.MinimumClusterTiles).OrderBy(p => p.Tiles.Count).FirstOrDefault();
            InvalidCluster = tooSmall;
            CanAddProposedEndTile = tooSmall == null;
            ShouldBeFinishedBecauseEndOfRegion = CanAddProposedEndTile && parts.GroupBy(p => p.GetCluster()).Any(g => g.Count() > 1);
            EventInvalidClustersTilesChanged?.Invoke(this);
        }

        /// <summary>
        /// Forgets the points and walls drawn so far.
        /// </summary>
        public void Clear()
        {
            DividingTiles.Clear();
            SegmentsByPoint.Clear();
            AddedSegments.Clear();
            WallBetweenTwoTilesList.Clear();
            CanAddProposedEndTile = true;
            ShouldBeFinishedBecauseEndOfRegion = false;
            bool wasInvalid = IsInvalidCluster;
            InvalidCluster = null;
            if (wasInvalid)
            {
                EventInvalidClustersTilesChanged?.Invoke(this);
            }
        }

        #endregion

        /// <summary>
        /// Builds the walls of the drawn edges; the districts they cut through split.
        /// </summary>
        public void ApplyWallSegments()
        {
            foreach (var segment in WallBetweenTwoTilesList.ToList())
            {
                if (segment.LeftOrBottomTile != null && segment.RightOrTopTile != null && !Manager.IsWallBetweenTiles(segment.LeftOrBottomTile, segment.RightOrTopTile))
                {
                    WallSegments.Add(PCClusterWall.Create(Manager, this, segment));
                }
            }
            Manager.OnDividerApplied(this);
        }

        /// <summary>
        /// Drops a disposed wall; a divider left without walls is removed.
        /// </summary>
        public void RemoveWallSegment(PCClusterWall wall)
        {
            WallSegments.Remove(wall);
            if (WallSegments.Count == 0)
            {
                Manager.OnDividerEmptied(this);
            }
        }
    }
}
