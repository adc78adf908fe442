using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a building's short info: the building of a structure, building or building
    /// instance, and whether it is about a built instance; handed to its views whenever it is set.
    /// </summary>
    public class PCBuildingShortInfoViewModel : MVVMGenericDefaultViewModel<IStructureDetailsProvider>
    {
        public PCBuilding Building => Model?.ProvideBuilding;

        public bool ForInstance => Model != null && Model.ProvideBuildingInstance;

        public override void Set(IStructureDetailsProvider model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
