using PC.TechTree;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a vertical tech tree category and the perk that unlocks it; it refreshes when
    /// that perk gets unlocked.
    /// </summary>
    public class PCTechTreeVerticalCategoryViewModel : MVVMGenericDefaultViewModel<PCTechTreeCategoryAsset>
    {
        private PCTechTreePerk _TechTreePerk;

        public PCTechTreePerk TechTreePerk
        {
            get => _TechTreePerk;
            set
            {
                if (_TechTreePerk)
                {
                    _TechTreePerk.OnPerkUnlocked -= OnPerkUnlocked;
                }
                _TechTreePerk = value;
                if (_TechTreePerk)
                {
                    _TechTreePerk.OnPerkUnlocked += OnPerkUnlocked;
                }
            }
        }

        public bool IsLocked => TechTreePerk && TechTreePerk.IsLocked();

        private void OnPerkUnlocked(PCTechTreePerk perk)
        {
            Refresh();
        }

        private void OnDestroy()
        {
            TechTreePerk = null;
        }
    }
}
