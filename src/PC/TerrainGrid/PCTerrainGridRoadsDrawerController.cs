using System.Collections.Generic;
using PC.Logistics;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// Follows the road network under the highlighted and the selected tile: each late update it
    /// gathers the road tiles joined to them, which the view draws as the highlighted roads.
    /// </summary>
    public class PCTerrainGridRoadsDrawerController : MonoBehaviour
    {
        private PCTerrainGridTile LastHighlightedTile;
        private PCTerrainGridTile LastSelectedTile;

        /// <summary>
        /// The road tiles joined to the highlighted or the selected tile.
        /// </summary>
        public HashSet<PCTerrainGridTile> DrawnRoadTiles { get; } = new HashSet<PCTerrainGridTile>();

        public void OnLateUpdate(PCTerrainGridTile highlightedTile, PCTerrainGridTile selectedTile)
        {
            if (highlightedTile == LastHighlightedTile && selectedTile == LastSelectedTile)
            {
                return;
            }
            LastHighlightedTile = highlightedTile;
            LastSelectedTile = selectedTile;
            DrawnRoadTiles.Clear();
            AddConnectedRoadTiles(highlightedTile);
            AddConnectedRoadTiles(selectedTile);
        }

        private static bool IsRoadTile(PCTerrainGridTile tile) => tile != null && tile.TryGetStructure(out var structure) && structure.GetBuildableArchetype() is PCLogisticRoad;

        private void AddConnectedRoadTiles(PCTerrainGridTile start)
        {
            if (!IsRoadTile(start) || DrawnRoadTiles.Contains(start))
            {
                return;
            }
            var queue = new Queue<PCTerrainGridTile>();
            queue.Enqueue(start);
            DrawnRoadTiles.Add(start);
            while (queue.Count > 0)
            {
                foreach (var neighbor in queue.Dequeue().GetHorizontalAndVerticalNeighborTiles())
                {
                    if (IsRoadTile(neighbor) && DrawnRoadTiles.Add(neighbor))
                    {
                        queue.Enqueue(neighbor);
                    }
                }
            }
        }
    }
}
