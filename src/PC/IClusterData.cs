using System.Collections.Generic;
using PC.TerrainGrid;

namespace PC
{
    /// <summary>
    /// A set of tiles forming a district, or a part of one being worked out.
    /// </summary>
    public interface IClusterData
    {
        HashSet<PCTerrainGridTile> Tiles { get; }

        /// <summary>
        /// The district the tiles belong to, if any.
        /// </summary>
        PCCluster GetCluster();
    }
}
