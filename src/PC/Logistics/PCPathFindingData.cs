using System.Collections.Generic;
using PC.TerrainGrid;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// The result of one path search: from where to where, the tiles of the path with the cost
    /// travelled at each half step (two a step: to the tiles' border, then to the next centre),
    /// and its whole cost.
    /// </summary>
    public class PCPathFindingData : ScriptableObject
    {
        public Vector2Int Start { get; set; }
        public Vector2Int End { get; set; }
        public List<PCTerrainGridTile> Tiles { get; } = new List<PCTerrainGridTile>();
        public List<float> Costs { get; } = new List<float>();

        /// <summary>
        /// The cost of the whole path, 0 when no path was found.
        /// </summary>
        public float PathValue { get; set; }

        private bool Ready;

        public bool IsReady() => Ready;

        public void SetReady() => Ready = true;
    }
}
