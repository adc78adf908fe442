using PC.Citizens;
using UnityEngine;

namespace PC.Traits
{
    /// <summary>
    /// A trait in the running game: whose it is and whether it is in force now.
    /// </summary>
    public class PCTraitInstance
    {
        public PCTraitAsset Asset { get; }

        /// <summary>
        /// Who holds the trait, e.g. "Tribe" or "Leader".
        /// </summary>
        public string Owner { get; }
        public bool IsActivated { get; private set; }

        public PCDataTraitsTuple Data => Asset.Data;
        public string ID => Data.ID;
        public string NameKey => Data.NameKey;
        public string LocalizedMechDesc => Data.MechDescKey.GetTranslationFromId();
        public Color Color => Data.Color;
        public Sprite Icon => Asset.Icon;
        public bool HideInTribeSummary => Data.HideInTribeSummary;
        public PCDataTraitsTuple.EFunctionalType FunctionalType => Data.FunctionalType;

        public PCTraitInstance(PCTraitAsset asset, string owner)
        {
            Asset = asset;
            Owner = owner;
        }

        /// <summary>
        /// The trait of the right kind for the asset's effect.
        /// </summary>
        public static PCTraitInstance Create(PCTraitAsset asset, string owner, System.Func<string, PCCitizenTribe> findTribe)
        {
            switch (asset.Data.FunctionalType)
            {
                case PCDataTraitsTuple.EFunctionalType.ModifyTribeFeature:
                    return new PCTraitInstanceModifyTribeFeature(asset, owner, findTribe);
                case PCDataTraitsTuple.EFunctionalType.ModifyConstructionCost:
                    return new PCTraitInstanceModifyConstructionCost(asset, owner);
                case PCDataTraitsTuple.EFunctionalType.GenerateResource:
                    return new PCTraitInstanceGenerateResource(asset, owner);
                default:
                    return new PCTraitInstance(asset, owner);
            }
        }

        public bool HasParent() => !string.IsNullOrEmpty(Data.ParentID);

        public void SetActivated(bool activated) => IsActivated = activated;
    }
}
