using PC.Logistics;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the exploration point selected on the map.
    /// </summary>
    public class PCExplorationFlagViewModel : MVVMGenericDefaultViewModel<PCLogisticExplorationPoint>
    {
    }
}
