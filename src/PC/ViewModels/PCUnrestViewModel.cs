using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of an unrest change shown by a pop-up.
    /// </summary>
    public class PCUnrestViewModel : MVVMGenericDefaultViewModel<int>
    {
    }
}
