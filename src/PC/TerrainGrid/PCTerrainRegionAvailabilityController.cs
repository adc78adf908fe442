using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// The regions of the island: each piece of land joined by ground gets an id (water is 0),
    /// each body of water one too. A region becomes available when a district is founded on it;
    /// closed terrains stay closed until they are unlocked.
    /// </summary>
    public class PCTerrainRegionAvailabilityController
    {
        private readonly PCTerrainGridController Controller;
        private readonly PCTerrainGridManager TerrainGridManager;
        private readonly HashSet<int> AvailableRegions = new HashSet<int>();
        private readonly Dictionary<PCTerrainGridTile, int> WaterBodies = new Dictionary<PCTerrainGridTile, int>();
        private readonly Dictionary<int, HashSet<int>> RegionsByWaterBody = new Dictionary<int, HashSet<int>>();

        public PCTerrainRegionAvailabilityController(PCTerrainGridController controller, PCTerrainGridManager terrainGridManager)
        {
            Controller = controller;
            TerrainGridManager = terrainGridManager;
        }

        /// <summary>
        /// The number of region ids in use (water's 0 included).
        /// </summary>
        public int RegionsCount { get; private set; } = 1;

        public bool IsTerrainClosed(int terrainID) => !TerrainGridManager.GetState().IsTerrainUnlocked(terrainID);

        public bool IsRegionAvailable(int regionID) => AvailableRegions.Contains(regionID);

        public void SetRegionAvailable(int regionID, bool available)
        {
            if (available)
            {
                AvailableRegions.Add(regionID);
            }
            else
            {
                AvailableRegions.Remove(regionID);
            }
        }

        /// <summary>
        /// Whether the water tile belongs to a body of water along an available region.
        /// </summary>
        public bool IsWaterReachingAvailableRegion(PCTerrainGridTile tile)
        {
            return WaterBodies.TryGetValue(tile, out int body) && RegionsByWaterBody[body].Any(IsRegionAvailable);
        }

        /// <summary>
        /// Gives every land tile the id of its region and finds the bodies of water and the
        /// regions along each.
        /// </summary>
        public void RecalculateRegions()
        {
            WaterBodies.Clear();
            RegionsByWaterBody.Clear();
            var visited = new HashSet<PCTerrainGridTile>();
            int nextRegion = 1;
            int nextWaterBody = 0;
            foreach (var start in Controller.AllTiles())
            {
                if (!visited.Add(start))
                {
                    continue;
                }
                bool water = start.IsWater();
                int id = water ? nextWaterBody++ : nextRegion++;
                var queue = new Queue<PCTerrainGridTile>();
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    var tile = queue.Dequeue();
                    if (water)
                    {
                        tile.RegionAvailabilityID = 0;
                        WaterBodies[tile] = id;
                    }
                    else
                    {
                        tile.RegionAvailabilityID = id;
                    }
                    foreach (var neighbor in tile.GetHorizontalAndVerticalNeighborTiles())
                    {
                        if (neighbor.IsWater() == water && visited.Add(neighbor))
                        {
                            queue.Enqueue(neighbor);
                        }
                    }
                }
            }
            RegionsCount = nextRegion;
            foreach (var pair in WaterBodies)
            {
                if (!RegionsByWaterBody.TryGetValue(pair.Value, out var regions))
                {
                    RegionsByWaterBody[pair.Value] = regions = new HashSet<int>();
                }
                foreach (var neighbor in pair.Key.GetHorizontalAndVerticalNeighborTiles().Where(n => !n.IsWater()))
                {
                    regions.Add(neighbor.RegionAvailabilityID);
                }
            }
        }
    }
}
