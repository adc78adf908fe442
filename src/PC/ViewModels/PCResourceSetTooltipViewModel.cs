using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the resources listed in a tooltip.
    /// </summary>
    public class PCResourceSetTooltipViewModel : MVVMGenericDefaultViewModel<PCResourceSet>
    {
    }
}
