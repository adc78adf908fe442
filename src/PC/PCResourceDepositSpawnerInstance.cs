/*
 * Creates a deposit spawner placed on one terrain tile. It is named after its asset and given a
 * data instance built from that asset.
 */
using PC.TerrainGrid;

namespace PC
{
    /// <summary>
    /// A spawner of deposits on a tile.
    /// </summary>
    public class PCResourceDepositSpawnerInstance : PCSpawnerInstance
    {
        public static PCResourceDepositSpawnerInstance Create(PCResourceDepositSpawnerAsset asset, PCTerrainGridTile tile)
        {
            var spawner = CreateInstance<PCResourceDepositSpawnerInstance>();
            // The asset name is copied so that each spawner shows which asset it came from.
            spawner.name = asset.name;
            spawner.PositionTile = tile;
            spawner.ProvideData = PCResourceDepositSpawnerDataInstance.Create(asset);
            return spawner;
        }
    }
}
