using PC.Citizens;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a tribe's ideology board in a tooltip.
    /// </summary>
    public class PCCitizenIdeologyBoardViewModel : MVVMGenericDefaultViewModel<PCCitizenTribe>
    {
    }
}
