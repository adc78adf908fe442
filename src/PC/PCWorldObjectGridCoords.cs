using PC.TerrainGrid;
using UnityEngine;
using VM;
using Zenject;

namespace PC
{
    /// <summary>
    /// Where an object lies on the grid: its centre tile and the corners of its footprint, to
    /// measure ranges from.
    /// </summary>
    public class PCWorldObjectGridCoords : VMSerializableScriptableObject
    {
        [Inject] private PCTerrainGridManagerState TerrainGridState;

        public Vector2Int Center { get; private set; }
        public Vector2Int Min { get; private set; }
        public Vector2Int Max { get; private set; }

        public static PCWorldObjectGridCoords Create(PCStructureInstance structure)
        {
            var coords = CreateInstance<PCWorldObjectGridCoords>();
            coords.name = "GridCoords";
            var center = structure.CenterTile != null ? structure.CenterTile.GetVectorPosition() : Vector2Int.zero;
            var min = structure.BottomLeftTile != null ? structure.BottomLeftTile.GetVectorPosition() : center;
            var max = structure.TopRightTile != null ? structure.TopRightTile.GetVectorPosition() : center;
            coords.Setup(center, min, max);
            return coords;
        }

        public void Setup(Vector2Int center) => Setup(center, center, center);

        public void Setup(Vector2Int center, Vector2Int min, Vector2Int max)
        {
            Center = center;
            Min = new Vector2Int(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y));
            Max = new Vector2Int(Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
        }

        /// <summary>
        /// Tiles between the two footprints along each axis (0 when they touch or overlap).
        /// </summary>
        public int DistanceTo(PCWorldObjectGridCoords other)
        {
            int dx = Mathf.Max(0, Mathf.Max(other.Min.x - Max.x, Min.x - other.Max.x));
            int dy = Mathf.Max(0, Mathf.Max(other.Min.y - Max.y, Min.y - other.Max.y));
            return Mathf.Max(dx, dy);
        }
    }
}
