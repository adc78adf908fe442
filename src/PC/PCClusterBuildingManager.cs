using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using PC.TerrainGrid;

namespace PC
{
    /// <summary>
    /// The buildings of one district: those standing on its tiles, and the walls around it.
    /// </summary>
    public class PCClusterBuildingManager
    {
        private readonly PCCluster Cluster;
        private readonly PCBuildingManager BuildingManager;

        public PCClusterBuildingManager(PCCluster cluster, PCBuildingManager buildingManager)
        {
            Cluster = cluster;
            BuildingManager = buildingManager;
        }

        public List<PCBuildingInstance> BuildingInstances => BuildingManager
            ? BuildingManager.GetState().CreatedStructures.BuildingInstances
                .Where(b => b && b.GetStructureInstance() && IsInRange(b.GetStructureInstance().CenterTile)).ToList()
            : new List<PCBuildingInstance>();

        /// <summary>
        /// The district's tiles walled off: along a district wall or under a wall piece.
        /// </summary>
        public List<PCTerrainGridTile> Walls => Cluster.Tiles.Where(t => t.ClusterWalls.Count > 0
                                                                       || (t.TryGetStructure(out var structure) && structure.GetBuildableArchetype() is PCLogisticRoad road && road.IsWall())).ToList();

        /// <summary>
        /// Whether the settlers' first camp stands in the district.
        /// </summary>
        public bool HasEncampment
        {
            get
            {
                var encampment = BuildingManager ? BuildingManager.GetState().CreatedStructures.EncampmentInstance : null;
                return encampment && encampment.GetStructureInstance() && IsInRange(encampment.GetStructureInstance().CenterTile);
            }
        }

        public bool IsInRange(PCTerrainGridTile tile) => tile != null && Cluster.Tiles.Contains(tile);
    }
}
