/*
 * Groups the built generator buildings into grids of generators whose reaches chain together, and
 * works them out again on every read of the grid list. Each Generator wraps a building's active
 * function with a range made once from its structure instance. The grid list property gathers
 * generators from the building manager's current state, then floods out from the first generator
 * not yet placed. It pulls in every remaining generator whose distance to a grid member is at most
 * the sum of both full radii. Nothing is cached, so every read scans all buildings anew.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// The electricity grids, read from data/ for the service electricity is: each grid is a group
    /// of built generators whose ranges touch, worked out from the buildings standing.
    /// </summary>
    public class PCElectricityGridsManager : ScriptableObject
    {
        /// <summary>
        /// A building making electricity, with its reach.
        /// </summary>
        public class Generator
        {
            private readonly PCBuildingRange Range;

            public PCBuildingFunctionAbstract RootFunction { get; }

            public Generator(PCBuildingFunctionAbstract rootFunction, PCBuildingManager buildingManager, int range)
            {
                RootFunction = rootFunction;
                // The range is built once, when the Generator is made, with the same value passed
                // for both range arguments.
                Range = PCBuildingRange.Create(rootFunction.BuildingInstance.GetStructureInstance(), buildingManager, range, range);
            }

            public PCBuildingRange GetRange() => Range;

            public Vector2Int Position => RootFunction.BuildingInstance.LogisticPoint.TilePosIndex;
        }

        /// <summary>
        /// Generators reaching one another.
        /// </summary>
        public class ElectricityGrid
        {
            public List<Generator> Generators { get; } = new List<Generator>();
        }

        public string ElectricityServiceId;
        public PCBuildingManager BuildingManager;

        /// <summary>
        /// Null when either the building manager or its service asset manager is missing.
        /// </summary>
        public PCBuildingService ElectricityServiceInstance =>
            BuildingManager && BuildingManager.ServiceAssetManager ? BuildingManager.ServiceAssetManager.GetServiceInstance(ElectricityServiceId) : null;

        public IReadOnlyList<ElectricityGrid> ElectricityGridsReadOnlyList
        {
            get
            {
                var generators = new List<Generator>();
                if (BuildingManager)
                {
                    // Skips null buildings and those without an archetype, an active function or a
                    // logistic point, because Position reads the logistic point.
                    foreach (var building in BuildingManager.GetState().CreatedStructures.BuildingInstances.Where(b => b && b.Building && b.ActiveFunction && b.LogisticPoint))
                    {
                        var function = building.Building.GetFunctionByType(PCDataBuildingsModesTuple.EFunctionType.EletricalGenerator);
                        // A generator function alone is not enough: only built structures count,
                        // so a generator still under construction joins no grid.
                        if (function && building.GetStructureInstance().IsBuiltStructure())
                        {
                            generators.Add(new Generator(building.ActiveFunction, BuildingManager, building.Building.GetRangeByFunction(function)));
                        }
                    }
                }
                var grids = new List<ElectricityGrid>();
                var left = new List<Generator>(generators);
                // Breadth-first grouping with transitive links. Take A at (0,0), B at (3,0) and C
                // at (10,0), each with full radius 2. A and B are 3 apart, which is within 4, so B
                // joins A's grid. C is 7 from B, so it starts a second grid.
                while (left.Count > 0)
                {
                    var grid = new ElectricityGrid();
                    var queue = new Queue<Generator>();
                    queue.Enqueue(left[0]);
                    left.RemoveAt(0);
                    while (queue.Count > 0)
                    {
                        var generator = queue.Dequeue();
                        grid.Generators.Add(generator);
                        // The matches are copied with ToList before they are removed from left,
                        // because left cannot change while it is being enumerated.
                        foreach (var other in left.Where(o => Vector2Int.Distance(o.Position, generator.Position) <= o.GetRange().GetFullRadius() + generator.GetRange().GetFullRadius()).ToList())
                        {
                            left.Remove(other);
                            queue.Enqueue(other);
                        }
                    }
                    grids.Add(grid);
                }
                return grids;
            }
        }
    }
}
