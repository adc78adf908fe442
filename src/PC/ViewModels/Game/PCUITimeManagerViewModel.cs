using VM.MVVM;

namespace PC.ViewModels.Game
{
    /// <summary>
    /// View model of the game time shown beside the resources.
    /// </summary>
    public class PCUITimeManagerViewModel : MVVMGenericDefaultViewModel<PCTimeManager>
    {
    }
}
