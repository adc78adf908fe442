using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the transfer a selected pier transport carries out.
    /// </summary>
    public class PCPierTransferInstanceViewModel : MVVMGenericDefaultViewModel<PCBuildingFunctionModulePierHandlerTransfer>
    {
    }
}
