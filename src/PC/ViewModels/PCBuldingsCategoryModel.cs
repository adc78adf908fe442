using System;
using System.Collections.Generic;
using System.Linq;
using PC.TechTree;
using UnityEngine;

namespace PC.ViewModels
{
    /// <summary>
    /// One category of the buildings toolbar with its items. Raises <see cref="EventModelChanged"/>
    /// when it or one of its bound items changes.
    /// </summary>
    public class PCBuldingsCategoryModel
    {
        public Sprite CategoryIcon { get; set; }
        public string CategoryId { get; set; }
        public string CategoryNameKey { get; set; }
        public string CategoryDescriptionKey { get; set; }
        public bool IsUnlocked { get; set; }
        public bool IsRoadCategory { get; set; }
        public List<PCBuldingToolbarItemModel> BuildingsInCategory { get; set; } = new List<PCBuldingToolbarItemModel>();

        /// <summary>
        /// The category's name in the current language.
        /// </summary>
        public string CategoryName => CategoryNameKey.GetTranslationFromId();

        public bool HasNewItems => BuildingsInCategory.Any(item => item.IsNewItem);

        public event Action<PCBuldingsCategoryModel> EventModelChanged;

        /// <summary>
        /// Asks the category's toggle to switch on.
        /// </summary>
        public event Action EventForceToggleCategory;

        public void Unlock(IPerkLock unlockedContent = null)
        {
            IsUnlocked = true;
            EventModelChanged?.Invoke(this);
        }

        /// <summary>
        /// Follows the changes of every item in the category.
        /// </summary>
        public void BindToUnlockBuildings()
        {
            foreach (var item in BuildingsInCategory)
            {
                BindToUnlockBuilding(item);
            }
        }

        public void BindToUnlockBuilding(PCBuldingToolbarItemModel item)
        {
            item.EventModelChanged -= OnItemChanged;
            item.EventModelChanged += OnItemChanged;
        }

        public void InvokeForceToggleCategory()
        {
            EventForceToggleCategory?.Invoke();
        }

        private void OnItemChanged(PCBuldingToolbarItemModel item)
        {
            EventModelChanged?.Invoke(this);
        }
    }
}
