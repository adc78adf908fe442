using PC.PCInput;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the key shortcut shown in a tooltip.
    /// </summary>
    public class PCKeyShortcutBinderViewModel : MVVMGenericDefaultViewModel<PCInputActionBindingHelper>
    {
    }
}
