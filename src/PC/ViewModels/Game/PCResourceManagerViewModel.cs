using VM.MVVM;

namespace PC.ViewModels.Game
{
    /// <summary>
    /// View model of the resources shown on the resource and time bar.
    /// </summary>
    public class PCResourceManagerViewModel : MVVMGenericDefaultViewModel<PCResourceManager>
    {
    }
}
