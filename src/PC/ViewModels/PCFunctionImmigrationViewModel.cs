using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a building's citizen immigration function and its immigration module, handed
    /// to its views whenever it is set.
    /// </summary>
    public class PCFunctionImmigrationViewModel : MVVMGenericDefaultViewModel<PCBuildingFunctionCitizenImmigration>
    {
        public PCBuildingFunctionModuleImmigrationHandler Immigration => Model ? Model.ImmigrationHandler : null;

        public override void Set(PCBuildingFunctionCitizenImmigration model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
