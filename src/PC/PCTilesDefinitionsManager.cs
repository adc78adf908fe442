using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The kinds of tiles, read from data/: every tile definition of the game and the special ones
    /// (the roof top a building can stand on, the tile under a district wall).
    /// </summary>
    public class PCTilesDefinitionsManager : ScriptableObject
    {
        public List<PCTileDefinitionAsset> TileDefinitions = new List<PCTileDefinitionAsset>();
        public PCTileDefinitionAsset RoofTopTileDefinition;
        public PCTileDefinitionAsset BuildingWallTileDefinition;

        private PCTilesDefinitionsManagerState State;

        /// <summary>
        /// The roof top tile of the loaded definitions.
        /// </summary>
        public static PCTileDefinitionAsset RoofTopTileDefinitionAsset { get; private set; }

        public PCTilesDefinitionsManagerState GetState()
        {
            if (!State)
            {
                State = CreateInstance<PCTilesDefinitionsManagerState>();
                foreach (var asset in TileDefinitions.Where(a => a))
                {
                    State.TileDefinitions[asset.Data.ID] = new PCTileDefinitionInstance(asset);
                }
                RoofTopTileDefinitionAsset = RoofTopTileDefinition;
                State.BuildingWallTileDefinition = BuildingWallTileDefinition ? GetTileDefinition(BuildingWallTileDefinition.Data.ID) : null;
            }
            return State;
        }

        /// <summary>
        /// The definition of the given id, or null.
        /// </summary>
        public PCTileDefinitionInstance GetTileDefinition(string id) => id != null && GetState().TileDefinitions.TryGetValue(id, out var definition) ? definition : null;
    }
}
