using System.Collections.Generic;
using PC.Traits;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the traits listed in a tooltip.
    /// </summary>
    public class PCTraitInstancesViewModel : MVVMGenericDefaultViewModel<List<PCTraitInstance>>
    {
    }
}
