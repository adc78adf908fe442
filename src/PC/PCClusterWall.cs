using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A wall between two tiles separating districts, part of a districts divider. Disposing it
    /// takes it off its tiles, and the districts on both sides join again.
    /// </summary>
    public class PCClusterWall : ScriptableObject
    {
        private PCClusterManager Manager;
        private bool Disposed;

        public WallBetweenTwoTilesStruct OppositeTiles { get; private set; }
        public PCClustersDivider ParentClustersDivider { get; private set; }
        public Vector3 CenterPosition { get; private set; }

        /// <summary>
        /// Whether a platform's edge made it; a platform placed next to it takes it away.
        /// </summary>
        public bool CreatedByPlatform { get; set; }

        public PCTerrainGridTile LeftOrBottomTile => OppositeTiles.LeftOrBottomTile;

        public static PCClusterWall Create(PCClusterManager manager, PCClustersDivider divider, WallBetweenTwoTilesStruct tiles)
        {
            var wall = CreateInstance<PCClusterWall>();
            wall.Manager = manager;
            wall.ParentClustersDivider = divider;
            wall.OppositeTiles = new WallBetweenTwoTilesStruct(tiles.LeftOrBottomTile, tiles.RightOrTopTile, wall);
            wall.name = $"Wall {tiles.LeftOrBottomTile.GlobalIndex_X},{tiles.LeftOrBottomTile.GlobalIndex_Y} - {tiles.RightOrTopTile.GlobalIndex_X},{tiles.RightOrTopTile.GlobalIndex_Y}";
            wall.RecalculateCenterPosition();
            tiles.LeftOrBottomTile.ClusterWalls.Add(wall);
            tiles.RightOrTopTile.ClusterWalls.Add(wall);
            return wall;
        }

        public bool IsVertical() => OppositeTiles.IsVertical();

        public bool IsHorizontal() => OppositeTiles.IsHorizontal();

        public bool IsWallBetween(PCTerrainGridTile tile, PCTerrainGridTile otherTile) => OppositeTiles.IsBetween(tile, otherTile);

        /// <summary>
        /// Puts the wall's centre on the ground between its tiles, at least at the water surface.
        /// </summary>
        public void RecalculateCenterPosition()
        {
            var center = OppositeTiles.CenterPosition;
            var grid = PCTerrainGridController.Instance;
            if (grid && grid.WaterManager)
            {
                center.y = Mathf.Max(center.y, grid.WaterManager.ShallowWaterLevel);
            }
            CenterPosition = center;
        }

        /// <summary>
        /// Removes the wall from its tiles and its divider; the districts are worked out again.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }
            Disposed = true;
            OppositeTiles.LeftOrBottomTile.ClusterWalls.Remove(this);
            OppositeTiles.RightOrTopTile.ClusterWalls.Remove(this);
            if (ParentClustersDivider)
            {
                ParentClustersDivider.RemoveWallSegment(this);
            }
            if (Manager)
            {
                Manager.OnWallRemoved(this);
            }
            Destroy(this);
        }
    }
}
