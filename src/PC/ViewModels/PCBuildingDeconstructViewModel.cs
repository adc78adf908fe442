using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a building instance that can be demounted, handed to its views whenever it is
    /// set.
    /// </summary>
    public class PCBuildingDeconstructViewModel : MVVMGenericDefaultViewModel<PCBuildingInstance>
    {
        public PCBuildingInstance BuildingInstance => Model;

        public override void Set(PCBuildingInstance model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
