using PC.Citizens;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the citizen manager behind the HUD's tribe buttons.
    /// </summary>
    public class PCCitizenTribesManagerViewModel : MVVMGenericDefaultViewModel<PCCitizenManager>
    {
    }
}
