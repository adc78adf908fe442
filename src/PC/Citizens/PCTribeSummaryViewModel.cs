using VM.MVVM;

namespace PC.Citizens
{
    /// <summary>
    /// View model of the tribe summary in the tribes window.
    /// </summary>
    public class PCTribeSummaryViewModel : MVVMGenericDefaultViewModel<PCCitizenTribe>
    {
    }
}
