using PC.Citizens;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the tribe emblems of a workforce's skill slots in a tooltip.
    /// </summary>
    public class PCTooltipTribeEmblemsViewModel : MVVMGenericDefaultViewModel<PCCitizenWorkforceSkillSlots>
    {
    }
}
