using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The running game's one instance of a status, shared by every citizen that has it, with the
    /// category it belongs to.
    /// </summary>
    public class PCCitizenStatusInstance : ScriptableObject
    {
        public PCCitizenStatusAsset Asset { get; private set; }
        public PCCitizenStatusCategoryAsset CategoryAsset { get; private set; }

        public PCDataCitizenStatusesTuple Data => Asset.Data;
        public PCDataCitizenStatusesTuple.EProblemTier ProblemTier => Data.ProblemTier;
        public string LocalizedName => Data.NameKey.GetTranslationFromId();

        public static PCCitizenStatusInstance Create(PCCitizenStatusAsset asset, PCCitizenStatusCategoryAsset categoryAsset)
        {
            var instance = CreateInstance<PCCitizenStatusInstance>();
            instance.name = asset.name;
            instance.Asset = asset;
            instance.CategoryAsset = categoryAsset;
            return instance;
        }

        public string GetId() => Data.ID;
    }
}
