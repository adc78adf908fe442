using PC.Laws;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a law tree category: its name key, colour and background.
    /// </summary>
    public class PCLawTreeCategoryViewModel : MVVMGenericDefaultViewModel<PCLawManager.CategoryData>
    {
    }
}
