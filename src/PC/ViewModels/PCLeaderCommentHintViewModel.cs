using PC.Citizens;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the hint about tribe leaders' comments on the toolbar.
    /// </summary>
    public class PCLeaderCommentHintViewModel : MVVMGenericDefaultViewModel<PCCitizenLeadersCommentsManager>
    {
        [Inject]
        private void Initialize(PCCitizenLeadersCommentsManager leadersCommentsManager)
        {
            Set(leadersCommentsManager);
        }
    }
}
