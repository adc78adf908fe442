using PC.Citizens;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one workforce of a building instance, handed to its views whenever it is set.
    /// </summary>
    public class PCBuildingWorkforceViewModel : MVVMGenericDefaultViewModel<PCCitizenWorkforce>
    {
        public PCCitizenWorkforce Workforce => Model;

        public PCBuildingInstance BuildingInstance => Model && Model.CurrentFunction ? Model.CurrentFunction.BuildingInstance : null;

        public override void Set(PCCitizenWorkforce model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
