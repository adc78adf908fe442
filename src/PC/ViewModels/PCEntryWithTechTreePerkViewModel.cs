using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a button that leads to a tech tree perk.
    /// </summary>
    public class PCEntryWithTechTreePerkViewModel : MVVMGenericDefaultViewModel<PCEntryWithTechTreePerkModel>
    {
    }
}
