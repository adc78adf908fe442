using VM;

namespace PC
{
    /// <summary>
    /// What a deposit spawner spawns: its kind from data/.
    /// </summary>
    public class PCResourceDepositSpawnerDataInstance : VMSerializableScriptableObject
    {
        public PCResourceDepositSpawnerAsset SpawnerAsset { get; private set; }

        public static PCResourceDepositSpawnerDataInstance Create(PCResourceDepositSpawnerAsset asset)
        {
            var data = CreateInstance<PCResourceDepositSpawnerDataInstance>();
            data.name = asset.name;
            data.SpawnerAsset = asset;
            return data;
        }
    }
}
