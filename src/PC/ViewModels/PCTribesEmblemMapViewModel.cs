using PC.Citizens;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the map of tribe emblems in the relations window, with the tribe it is centred
    /// on.
    /// </summary>
    public class PCTribesEmblemMapViewModel : MVVMGenericDefaultViewModel<PCCitizenManager>
    {
        public PCCitizenTribe SelectedTribe { get; set; }
    }
}
