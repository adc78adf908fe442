using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a button that leads to a law of the law tree.
    /// </summary>
    public class PCEntryWithLawTreePerkViewModel : MVVMGenericDefaultViewModel<PCEntryWithLawTreePerkModel>
    {
    }
}
