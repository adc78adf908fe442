using PC.TechTree;
using UnityEngine;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one tech tree perk: its state colours, its place in its branch and, for the
    /// properties panel, whether it was reached from another perk.
    /// </summary>
    public class PCTechTreePerkViewModel : MVVMGenericDefaultViewModel<PCTechTreePerk>
    {
        [Inject] private PCTechTreeManager TechTreeManager;

        [field: SerializeField] public Color LockedStateColor { get; private set; }
        [field: SerializeField] public Color LockedStateColorHighlight { get; private set; }
        [field: SerializeField] public Color AvailableToUnlockStateColor { get; private set; }
        [field: SerializeField] public Color AvailableToUnlockStateColorHighlight { get; private set; }
        [field: SerializeField] public Color UnlockedStateColor { get; private set; }
        [field: SerializeField] public Color UnlockedStateColorHighlight { get; private set; }

        public PCTechTreePerk Perk => Model;

        public bool IsLocked => Model && Model.IsLocked();

        /// <summary>
        /// The perk whose resource this perk's node unlocks; assigned before <see cref="Set"/>.
        /// </summary>
        public PCTechTreePerkAsset UnlockResourceAsset { get; set; }

        [MVVMBiding] public PCTechTreePerk UnlockResourcePerk { get; private set; }

        /// <summary>
        /// The colour of the state the node shows: locked, available to unlock or unlocked.
        /// </summary>
        [MVVMBiding] public Color StateColor { get; private set; }

        [MVVMBiding] public bool IsFirstElementOnList { get; private set; }

        [MVVMBiding] public bool IsLastElementOnList { get; private set; }

        [MVVMBiding] public bool IsLastVisibleArrow { get; private set; }

        /// <summary>
        /// Whether the perk was opened from another perk that requires it, so the panel offers the
        /// way back.
        /// </summary>
        [MVVMBiding] public bool IsFocusedFromOtherPerk { get; private set; }

        public override void Set(PCTechTreePerk model)
        {
            UnlockResourcePerk = UnlockResourceAsset && TechTreeManager ? TechTreeManager.GetPerkById(UnlockResourceAsset.Data.ID) : null;
            base.Set(model);
        }

        public void SetUnlockedStateVisuals() => SetStateColor(UnlockedStateColor);

        public void SetAvailableToUnlockStateVisuals() => SetStateColor(AvailableToUnlockStateColor);

        public void SetLockedStateVisuals() => SetStateColor(LockedStateColor);

        public void SetIsFirstElementOnList()
        {
            IsFirstElementOnList = true;
            NotifyPropertyChanged(nameof(IsFirstElementOnList));
        }

        public void SetIsLastElementOnList()
        {
            IsLastElementOnList = true;
            NotifyPropertyChanged(nameof(IsLastElementOnList));
        }

        public void SetIsLastVisibleArrow()
        {
            IsLastVisibleArrow = true;
            NotifyPropertyChanged(nameof(IsLastVisibleArrow));
        }

        public void OnRequiredTechPerkFocus()
        {
            IsFocusedFromOtherPerk = true;
            NotifyPropertyChanged(nameof(IsFocusedFromOtherPerk));
        }

        public void OnReturnedToPreviousTechPerk()
        {
            IsFocusedFromOtherPerk = false;
            NotifyPropertyChanged(nameof(IsFocusedFromOtherPerk));
        }

        private void SetStateColor(Color stateColor)
        {
            StateColor = stateColor;
            NotifyPropertyChanged(nameof(StateColor));
        }
    }
}
