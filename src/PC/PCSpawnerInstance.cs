using PC.TerrainGrid;
using VM;

namespace PC
{
    /// <summary>
    /// A spawner standing on a tile, with the data of what it spawns.
    /// </summary>
    public class PCSpawnerInstance : VMSerializableScriptableObject
    {
        public PCTerrainGridTile PositionTile { get; protected set; }

        /// <summary>
        /// The data of what it spawns, of the kind of spawner.
        /// </summary>
        public VMSerializableScriptableObject ProvideData { get; protected set; }
    }
}
