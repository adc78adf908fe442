using PC.TerrainGrid;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// An archetype with a look in the world: its footprint, the tiles it stands on and what
    /// kind of visible object it makes.
    /// </summary>
    public interface IVisibleArchetype
    {
        Vector2Int GetSize();
        PCTilesDefinitionsGroupInstance GetFirstTilesGroup();
        EVisibleObjectType GetVisibleObjectType();
    }
}
