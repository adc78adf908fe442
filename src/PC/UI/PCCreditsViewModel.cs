using System.Collections.Generic;
using VM.MVVM;

namespace PC.UI
{
    /// <summary>
    /// View model of the credits screen and its entries.
    /// </summary>
    public class PCCreditsViewModel : MVVMGenericDefaultViewModel<List<PCCreditsCreditModel>>
    {
    }
}
