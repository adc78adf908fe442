using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a floating value.
    /// </summary>
    public class PCFloatingValueViewModel : MVVMGenericDefaultViewModel<PCFloatingValueModel>
    {
    }
}
