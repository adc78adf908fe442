using UnityEngine;

namespace PC
{
    /// <summary>
    /// A kind of tile (ground, water, roof top...), read from data/.
    /// </summary>
    public class PCTileDefinitionAsset : ScriptableObject
    {
        public PCDataTilesTuple Data = new PCDataTilesTuple();

        public bool IsWater() => (Data.Type & (PCDataTilesTuple.EType.Water | PCDataTilesTuple.EType.EnclosedWaterTile)) != 0;

        public string GetLocalizedName() => Data.NameKey.GetTranslationFromId() ?? Data.NameKey;
    }
}
