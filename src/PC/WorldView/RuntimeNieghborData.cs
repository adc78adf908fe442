using PC.TerrainGrid;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// A neighbour of a modular prefab's piece as found on the grid: its tile, position, the
    /// object or structure standing there, and whether it is built yet.
    /// </summary>
    public class RuntimeNieghborData
    {
        public bool Exist;
        public bool IsUnbuilded;
        public PCTerrainGridTile Tile;
        public Vector3 Position;
        public GameObject UnityGameObject;
        public PCStructureInstance StructureInstance;
    }
}
