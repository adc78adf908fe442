using PC.Buildings;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the deposit group selected for scavenging.
    /// </summary>
    public class PCScavengeViewModel : MVVMGenericDefaultViewModel<IDepositGroup>
    {
    }
}
