using PC.Citizens;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the citizen manager shown in the tribe window.
    /// </summary>
    public class PCCitizenManagerViewModel : MVVMGenericDefaultViewModel<PCCitizenManager>
    {
        [Inject]
        private void Initialize(PCCitizenManager citizenManager)
        {
            Set(citizenManager);
        }
    }
}
