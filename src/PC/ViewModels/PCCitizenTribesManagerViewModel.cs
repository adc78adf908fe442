using System.Collections.Generic;
using PC.Citizens;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the citizen manager behind the HUD's tribe buttons: the tribes whose leaders
    /// the HUD shows.
    /// </summary>
    public class PCCitizenTribesManagerViewModel : MVVMGenericDefaultViewModel<PCCitizenManager>
    {
        [Inject] private PCCitizenManager CitizenManager;

        [MVVMBiding] public List<PCCitizenTribe> ActiveTribes => CitizenManager.GetActiveTribesList();
    }
}
