using System;
using System.Collections.Generic;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// The status categories of the game, among them those for deaths and for sickness.
    /// </summary>
    [Serializable]
    public class PCCitizenStatusCategoriesAssetSet
    {
        public List<PCCitizenStatusCategoryAsset> Categories = new List<PCCitizenStatusCategoryAsset>();
        public PCCitizenStatusCategoryAsset MortalityCategory;
        public PCCitizenStatusCategoryAsset SicknessCategory;

        public PCCitizenStatusCategoryAsset GetCategory(string id) => Categories.Find(c => c && c.Data.ID == id);
    }
}
