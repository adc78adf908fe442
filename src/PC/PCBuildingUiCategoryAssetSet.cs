/*
 * Lists the buildings toolbar categories and finds them by ID or in UI-index order, passing over
 * null or destroyed entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The categories of the buildings toolbar, read from data/.
    /// </summary>
    public class PCBuildingUiCategoryAssetSet : ScriptableObject
    {
        public List<PCBuildingUiCategoryAsset> Categories = new List<PCBuildingUiCategoryAsset>();

        /// <summary>
        /// OrderBy is stable, so categories with equal UiIndex keep their list order.
        /// </summary>
        public IEnumerable<PCBuildingUiCategoryAsset> GetOrderedCategoriesByUiIndex() => Categories.Where(c => c).OrderBy(c => c.Data.UiIndex);

        public PCBuildingUiCategoryAsset GetCategory(string id) => Categories.FirstOrDefault(c => c && c.Id == id);
    }
}
