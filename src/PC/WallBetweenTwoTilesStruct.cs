using System;
using System.Collections.Generic;
using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The edge between two neighbouring tiles where a district wall stands or would stand; the
    /// left or bottom tile always comes first. Two structs are equal when they name the same edge.
    /// </summary>
    public struct WallBetweenTwoTilesStruct : IEquatable<WallBetweenTwoTilesStruct>
    {
        public PCTerrainGridTile LeftOrBottomTile { get; }
        public PCTerrainGridTile RightOrTopTile { get; }

        /// <summary>
        /// The wall standing on this edge, if any.
        /// </summary>
        public PCClusterWall ClusterWallHandle { get; }

        public WallBetweenTwoTilesStruct(PCTerrainGridTile tile, PCTerrainGridTile otherTile, PCClusterWall clusterWallHandle)
        {
            bool tileFirst = tile.GlobalIndex_X + tile.GlobalIndex_Y <= otherTile.GlobalIndex_X + otherTile.GlobalIndex_Y;
            LeftOrBottomTile = tileFirst ? tile : otherTile;
            RightOrTopTile = tileFirst ? otherTile : tile;
            ClusterWallHandle = clusterWallHandle;
        }

        /// <summary>
        /// Whether the wall runs along the y axis (the tiles lie side by side on x).
        /// </summary>
        public bool IsVertical() => LeftOrBottomTile.GlobalIndex_X != RightOrTopTile.GlobalIndex_X;

        public bool IsHorizontal() => !IsVertical();

        public Vector3 CenterPosition => (LeftOrBottomTile.GroundCenterPosition + RightOrTopTile.GroundCenterPosition) * 0.5f;

        /// <summary>
        /// The two ends of the wall on the ground plane (x, z).
        /// </summary>
        public List<Vector2> GetWallEndsPositions()
        {
            var center = CenterPosition;
            float half = PCTerrainGridController.Instance ? PCTerrainGridController.Instance.UnitsPerTile * 0.5f : 0.5f;
            return IsVertical()
                ? new List<Vector2> { new Vector2(center.x, center.z - half), new Vector2(center.x, center.z + half) }
                : new List<Vector2> { new Vector2(center.x - half, center.z), new Vector2(center.x + half, center.z) };
        }

        public bool IsBetween(PCTerrainGridTile tile, PCTerrainGridTile otherTile) =>
            (LeftOrBottomTile == tile && RightOrTopTile == otherTile) || (LeftOrBottomTile == otherTile && RightOrTopTile == tile);

        public bool Equals(WallBetweenTwoTilesStruct other) => LeftOrBottomTile == other.LeftOrBottomTile && RightOrTopTile == other.RightOrTopTile;

        public override bool Equals(object obj) => obj is WallBetweenTwoTilesStruct other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(LeftOrBottomTile, RightOrTopTile);
    }
}
