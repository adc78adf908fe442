using System;
using PC.TechTree;

namespace PC.ViewModels
{
    /// <summary>
    /// One item of the buildings toolbar: a building (or road) with up to two upgrade levels, which
    /// of them are unlocked, and whether it is new to the player. Raises
    /// <see cref="EventModelChanged"/> when its state changes.
    /// </summary>
    public class PCBuldingToolbarItemModel
    {
        private bool _IsNewItem;

        public IBuildableArchetype StructureInstanceLvl1 { get; set; }
        public IBuildableArchetype StructureInstanceLvl2 { get; set; }
        public IBuildableArchetype StructureInstanceLvl3 { get; set; }

        public bool IsUnlocked { get; set; }
        public bool IsUnlockedLvl2 { get; private set; }
        public bool IsUnlockedLvl3 { get; private set; }

        public bool IsSmallIcon { get; set; }

        /// <summary>
        /// Whether the item belongs to the category shown in the toolbar.
        /// </summary>
        public bool IsActiveInCategory { get; set; }

        /// <summary>
        /// Whether a hyperlink asked to point the player at this item.
        /// </summary>
        public bool ShowHighlightFromHyperlink { get; set; }

        /// <summary>
        /// Whether a level of it was unlocked and the player has not built it yet.
        /// </summary>
        public bool IsNewItem
        {
            get => _IsNewItem;
            set
            {
                _IsNewItem = value;
                InvokeEventRefreshModel();
            }
        }

        public event Action<PCBuldingToolbarItemModel> EventModelChanged;

        /// <summary>
        /// Asks the item's toggle to switch on and choose the given level of it for building.
        /// </summary>
        public event Action<IBuildableArchetype> EventForceToggleOnSpecificBuildingLevel;

        public bool ContainsArchetype(IBuildableArchetype archetype) =>
            archetype != null && (archetype == StructureInstanceLvl1 || archetype == StructureInstanceLvl2 || archetype == StructureInstanceLvl3);

        public void Unlock(IPerkLock unlockedContent = null)
        {
            IsUnlocked = true;
            IsNewItem = true;
        }

        public void UnlockLvl2(IPerkLock unlockedContent)
        {
            IsUnlockedLvl2 = true;
            IsNewItem = true;
        }

        public void UnlockLvl3(IPerkLock unlockedContent)
        {
            IsUnlockedLvl3 = true;
            IsNewItem = true;
        }

        public void InvokeEventRefreshModel()
        {
            EventModelChanged?.Invoke(this);
        }

        public void InvokeForceToggleOnSpecificBuildingLevel(IBuildableArchetype archetype)
        {
            EventForceToggleOnSpecificBuildingLevel?.Invoke(archetype);
        }

        /// <summary>
        /// Asks the item's toggle to switch on at its first level.
        /// </summary>
        public void InvokeForceToggleBuilding()
        {
            InvokeForceToggleOnSpecificBuildingLevel(StructureInstanceLvl1);
        }
    }
}
