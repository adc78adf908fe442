using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// A category of citizen statuses (hunger, sickness, mortality...), read from data/.
    /// </summary>
    public class PCCitizenStatusCategoryAsset : ScriptableObject
    {
        public PCDataCitizenStatusesCategoriesTuple Data = new PCDataCitizenStatusesCategoriesTuple();
        public Sprite Icon;

        /// <summary>
        /// The kind of building (its needs filter type) whose billboards show this category.
        /// </summary>
        public string FilterType;

        public Sprite GetIcon => Icon;
    }
}
