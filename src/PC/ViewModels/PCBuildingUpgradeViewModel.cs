using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a building instance's upgrade to its next levels, handed to its views whenever
    /// it is set.
    /// </summary>
    public class PCBuildingUpgradeViewModel : MVVMGenericDefaultViewModel<PCBuildingInstance>
    {
        public override void Set(PCBuildingInstance model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
