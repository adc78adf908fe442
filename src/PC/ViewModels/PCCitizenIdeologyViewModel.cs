using PC.Citizens;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the ideology a tribe holds on one side of an ideology slider.
    /// </summary>
    public class PCCitizenIdeologyViewModel : MVVMGenericDefaultViewModel<PCCitizenIdeologyInstance>
    {
    }
}
