using UnityEngine;

namespace PC
{
    /// <summary>
    /// A kind of place where deposits spring up, read from data/: the deposit it spawns, how
    /// often and how far around it, and the effect marking its area.
    /// </summary>
    public class PCResourceDepositSpawnerAsset : ScriptableObject
    {
        public PCResourceDepositAsset DepositAsset;
        public int Range = 3;
        public GameObject AreaEffectPrefab;
    }
}
