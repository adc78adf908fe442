using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using UnityEngine;
using VM.Pathfinding;

namespace PC.Logistics
{
    /// <summary>
    /// Finds the cheapest path over the grid between two tiles (A*), read from data/ for its costs:
    /// each half of a step (to the tiles' border, then on to the next centre) costs the logistic
    /// value of the tile stepped on, less on roads; climbing costs more. A check may ask for free
    /// tiles, walkable ground and no walls on the way.
    /// </summary>
    public class PCPathFinding : ScriptableObject
    {
        /// <summary>
        /// One step of a found path.
        /// </summary>
        public class Node
        {
            public PCTerrainGridTile Tile { get; }
            public Vector3 Position => Tile.CenterPosition;

            public Node(PCTerrainGridTile tile)
            {
                Tile = tile;
            }
        }

        /// <summary>
        /// The part of a tile's cost paid when a road stands on it.
        /// </summary>
        public float RoadCostMultiplier = 0.5f;
        public float ClimbCost = 2f;

        /// <summary>
        /// The path from <paramref name="start"/> to <paramref name="end"/> over tiles of the
        /// required kinds, as the check asks; empty when there is none. The search's data is given
        /// out; the caller destroys it.
        /// </summary>
        public List<Node> FindAPath(PCTerrainGridTile start, PCTerrainGridTile end, PCDataTilesTuple.EType requiredTileTypes, EPathCheckType checkType,
            out PCPathFindingData data, PCLogisticRoad road)
        {
            data = Search(start, end, tile => tile == start || tile == end || IsPassable(tile, requiredTileTypes, checkType, road));
            return data.Tiles.Select(t => new Node(t)).ToList();
        }

        /// <summary>
        /// The path a carrier walks between two tiles: over ground, platforms and roads, and over
        /// water where a road joins regions; around the other structures, whose tiles it enters
        /// only at its ends.
        /// </summary>
        public PCPathFindingData FindLogisticPath(PCTerrainGridTile start, PCTerrainGridTile end)
        {
            return Search(start, end, tile => tile == start || tile == end || (tile.IsGroundOrPlatformTile() || tile.HasRegionConnector(false) || tile.IsShallowWater())
                && IsPassable(tile, tile.DefinitionAsset.Data.Type, EPathCheckType.TileObstacleCheck, null));
        }

        private static bool IsPassable(PCTerrainGridTile tile, PCDataTilesTuple.EType requiredTileTypes, EPathCheckType checkType, PCLogisticRoad road)
        {
            if ((requiredTileTypes & tile.DefinitionAsset.Data.Type) == 0)
            {
                return false;
            }
            if ((checkType & EPathCheckType.TileObstacleCheck) != 0 && tile.TryGetStructure(out var structure) && !(structure.GetBuildableArchetype() is PCLogisticRoad))
            {
                return false;
            }
            if ((checkType & EPathCheckType.TileGroundCheck) != 0 && road != null && road.GetFirstTilesGroup() != null
                && !road.GetFirstTilesGroup().ContainsTileDefinition(tile.DefinitionAsset))
            {
                return false;
            }
            return (checkType & EPathCheckType.TileWallCheck) == 0 || tile.ClusterWalls.Count == 0;
        }

        private float StepCost(PCTerrainGridTile from, PCTerrainGridTile to)
        {
            float cost = Mathf.Max(1, to.DefinitionAsset.Data.LogisticValue);
            if (to.TryGetStructure(out var structure) && structure.GetBuildableArchetype() is PCLogisticRoad)
            {
                cost *= RoadCostMultiplier;
            }
            if (PCTerrainGridTile.IsLadderBetweenTiles(from, to))
            {
                cost += ClimbCost;
            }
            return cost;
        }

        private PCPathFindingData Search(PCTerrainGridTile start, PCTerrainGridTile end, System.Func<PCTerrainGridTile, bool> passable)
        {
            var data = CreateInstance<PCPathFindingData>();
            data.name = "PathFindingData";
            if (start == null || end == null)
            {
                data.SetReady();
                return data;
            }
            data.Start = start.GetLogisticPosition();
            data.End = end.GetLogisticPosition();
            var costs = new Dictionary<PCTerrainGridTile, float> { [start] = 0f };
            var previous = new Dictionary<PCTerrainGridTile, PCTerrainGridTile>();
            var open = new List<PCTerrainGridTile> { start };
            var closed = new HashSet<PCTerrainGridTile>();
            float Heuristic(PCTerrainGridTile tile) => Mathf.Abs(tile.GlobalIndex_X - end.GlobalIndex_X) + Mathf.Abs(tile.GlobalIndex_Y - end.GlobalIndex_Y);
            while (open.Count > 0)
            {
                var current = open.OrderBy(t => costs[t] + Heuristic(t) * RoadCostMultiplier).First();
                if (current == end)
                {
                    break;
                }
                open.Remove(current);
                closed.Add(current);
                foreach (var neighbor in current.GetHorizontalAndVerticalNeighborTiles())
                {
                    if (closed.Contains(neighbor) || !passable(neighbor))
                    {
                        continue;
                    }
                    float cost = costs[current] + StepCost(current, neighbor);
                    if (!costs.TryGetValue(neighbor, out float known) || cost < known)
                    {
                        costs[neighbor] = cost;
                        previous[neighbor] = current;
                        if (!open.Contains(neighbor))
                        {
                            open.Add(neighbor);
                        }
                    }
                }
            }
            if (costs.ContainsKey(end))
            {
                var path = new List<PCTerrainGridTile>();
                for (var tile = end; tile != null; tile = previous.TryGetValue(tile, out var before) ? before : null)
                {
                    path.Insert(0, tile);
                }
                data.Tiles.AddRange(path);
                float travelled = 0f;
                for (int i = 1; i < path.Count; i++)
                {
                    float step = StepCost(path[i - 1], path[i]);
                    data.Costs.Add(travelled += step);
                    data.Costs.Add(travelled += step);
                }
                data.PathValue = travelled;
            }
            data.SetReady();
            return data;
        }
    }
}
