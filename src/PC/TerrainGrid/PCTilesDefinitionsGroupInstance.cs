using System.Collections.Generic;
using System.Linq;

namespace PC.TerrainGrid
{
    /// <summary>
    /// A group of tile definitions, e.g. the tiles a building or a road can be placed on.
    /// </summary>
    public class PCTilesDefinitionsGroupInstance
    {
        public List<PCTileDefinitionInstance> TilesDefinitions { get; } = new List<PCTileDefinitionInstance>();

        public PCTilesDefinitionsGroupInstance(IEnumerable<PCTileDefinitionAsset> assets)
        {
            TilesDefinitions.AddRange(assets.Where(a => a).Select(a => new PCTileDefinitionInstance(a)));
        }

        public bool ContainsTileDefinition(PCTileDefinitionAsset asset) => asset && TilesDefinitions.Any(d => d.Asset == asset);
    }
}
