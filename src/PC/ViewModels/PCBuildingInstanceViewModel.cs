using System.Collections.Generic;
using PC.Traits;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a service building instance: the building and the traits in force that change
    /// its service capacity, handed to its views whenever it is set.
    /// </summary>
    public class PCBuildingInstanceViewModel : MVVMGenericDefaultViewModel<PCBuildingInstance>
    {
        [Inject] private PCTraitsManager TraitsManager;

        public PCBuildingInstance BuildingInstance => Model;

        public List<PCTraitInstance> ActiveModifyBuildingServiceCapacityTraits =>
            TraitsManager ? TraitsManager.GetActivatedTraitsByType(PCDataTraitsTuple.EFunctionalType.ModifyBuildingServiceCapacity) : new List<PCTraitInstance>();

        public override void Set(PCBuildingInstance model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
