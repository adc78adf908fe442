using System.Collections.Generic;
using PC.Logistics;
using Sirenix.OdinInspector;

namespace PC.TerrainGrid
{
    public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour
    {
        /// <summary>
        /// The platform pass of one building-phase update: the pieces that can be built, those
        /// touching ground or a platform, and those reached from them.
        /// </summary>
        private struct PlatformState
        {
            public HashSet<ObjectToBuildData> objectsThatCanBeBuild;
            public HashSet<ObjectToBuildData> objectsToBuildWithGroundOrPlatformNeighbor;
            public HashSet<ObjectToBuildData> objectsToBuildConnectedToGroundOrPlatformNeighbor;
        }

        /// <summary>
        /// What a path search with the ground check asks for.
        /// </summary>
        private struct PathSearchState
        {
            public PCTerrainGridTile startTile;
            public PCTerrainGridTile endTile;
            public PCDataTilesTuple.EType requiredTileTypes;
            public PCLogisticRoad chosenArchetypeAsRoad;
        }

        /// <summary>
        /// The path that search found.
        /// </summary>
        private struct PathResultState
        {
            public List<PCPathFinding.Node> path;
        }
    }
}
