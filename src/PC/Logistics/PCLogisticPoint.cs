using PC.TerrainGrid;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// A place on the grid carriers go to and from: a tile, and the structure standing there if
    /// any.
    /// </summary>
    public class PCLogisticPoint : ScriptableObject
    {
        public PCTerrainGridTile Tile { get; protected set; }
        public PCStructureInstance StructureInstance { get; private set; }

        public Vector2Int TilePosIndex => Tile != null ? Tile.GetLogisticPosition() : Vector2Int.zero;

        public static PCLogisticPoint Create(PCTerrainGridTile tile, PCStructureInstance structureInstance = null)
        {
            var point = CreateInstance<PCLogisticPoint>();
            point.Tile = tile;
            point.StructureInstance = structureInstance;
            point.name = tile != null ? tile.ToString() : "LogisticPoint";
            return point;
        }
    }
}
