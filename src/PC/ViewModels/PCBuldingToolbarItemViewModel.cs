using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one item of the buildings toolbar: the level of it that its toggle chooses
    /// for building (the first, unless the toolbar asks for another), whose details its structure
    /// view model shows.
    /// </summary>
    public class PCBuldingToolbarItemViewModel : MVVMGenericDefaultViewModel<PCBuldingToolbarItemModel>
    {
        [SerializeField] private Toggle Toggle;
        [SerializeField] private PCWorldViewStructureViewModel StructureViewModel;

        /// <summary>
        /// The building or road the toggle chooses.
        /// </summary>
        public IStructureDetailsProvider Building => StructureViewModel.Model as IStructureDetailsProvider;

        [MVVMBiding] public string Name => StructureViewModel.Name;

        public override void Set(PCBuldingToolbarItemModel model)
        {
            if (Model != null)
            {
                Model.EventForceToggleOnSpecificBuildingLevel -= ForceToggle;
            }
            StructureViewModel.Set(model.StructureInstanceLvl1);
            base.Set(model);
            model.EventForceToggleOnSpecificBuildingLevel += ForceToggle;
        }

        private void ForceToggle(IBuildableArchetype level)
        {
            StructureViewModel.Set(level ?? Model.StructureInstanceLvl1);
            Refresh();
            Toggle.isOn = true;
        }

        private void OnDestroy()
        {
            if (Model != null)
            {
                Model.EventForceToggleOnSpecificBuildingLevel -= ForceToggle;
            }
        }
    }
}
