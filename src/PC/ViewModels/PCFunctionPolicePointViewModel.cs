using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a police point: a building function whose workforce are policemen, handed to
    /// its views whenever it is set.
    /// </summary>
    public class PCFunctionPolicePointViewModel : MVVMGenericDefaultViewModel<PCBuildingFunctionWithWorkforces>
    {
        public PCBuildingFunctionWithWorkforces PolicePoint => Model;

        public override void Set(PCBuildingFunctionWithWorkforces model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
