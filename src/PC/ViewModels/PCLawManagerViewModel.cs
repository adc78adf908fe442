using PC.Laws;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the law tree: the law the player inspects in it.
    /// </summary>
    public class PCLawManagerViewModel : MVVMGenericDefaultViewModel<PCLaw>
    {
        public PCLaw InspectedLaw => Model;

        public void SetInspectedLaw(PCLaw law)
        {
            Set(law);
        }
    }
}
