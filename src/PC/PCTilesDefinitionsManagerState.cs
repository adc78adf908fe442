using System.Collections.Generic;
using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The tile definitions in play: every kind of tile by id and the special ones the rules ask for.
    /// </summary>
    public class PCTilesDefinitionsManagerState : ScriptableObject
    {
        public Dictionary<string, PCTileDefinitionInstance> TileDefinitions { get; } = new Dictionary<string, PCTileDefinitionInstance>();

        /// <summary>
        /// The tile a district wall stands on.
        /// </summary>
        public PCTileDefinitionInstance BuildingWallTileDefinition { get; set; }
    }
}
