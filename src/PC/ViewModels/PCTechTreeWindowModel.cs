using System;
using PC.TechTree;

namespace PC.ViewModels
{
    /// <summary>
    /// State of the tech tree window: the category whose tree is shown, if any. Raises
    /// <see cref="EventCategoryActivated"/> when a category is shown.
    /// </summary>
    public class PCTechTreeWindowModel
    {
        /// <summary>
        /// How a category came to be shown: picked by the player, or opened to focus a perk in it.
        /// </summary>
        public enum ECategoryActiveMode
        {
            SelectedByPlayer,
            PerkFocus
        }

        public PCTechTreeCategoryAsset ActiveCategory { get; private set; }

        public event Action<ECategoryActiveMode> EventCategoryActivated;

        public bool IsCategoryActive(PCTechTreeCategoryAsset category) => category && ActiveCategory == category;

        public void ActivateCategoryForAsset(PCTechTreeCategoryAsset category, bool selectedByPlayer)
        {
            ActiveCategory = category;
            EventCategoryActivated?.Invoke(selectedByPlayer ? ECategoryActiveMode.SelectedByPlayer : ECategoryActiveMode.PerkFocus);
        }
    }
}
