using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a structure archetype offered for building; for an upgrade button it also
    /// holds the building instance and building it would replace.
    /// </summary>
    public class PCWorldViewStructureViewModel : MVVMGenericDefaultViewModel<IBuildableArchetype>
    {
        public PCBuildingInstance BuildingInstanceToUpgradeFrom { get; set; }

        public PCBuilding BuildingToUpgradeFrom { get; set; }

        public bool IsViewModelFromUpgradeButton { get; set; }
    }
}
