using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the leader comment shown on the bottom toolbar.
    /// </summary>
    public class PCCitizenLeaderCommentViewModel : MVVMGenericDefaultViewModel<PCCitizenLeaderCommentModel>
    {
        [MVVMBiding] public string LeaderComment => Model?.LeaderComment;

        [MVVMBiding] public string LeaderName => Model?.LeaderName;
    }
}
