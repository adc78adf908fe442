using PC.ViewModels;
using VM.MVVM;

namespace PC.UI
{
    /// <summary>
    /// View model of the bottom-left toolbar; it follows the task list so the toolbar shows the
    /// tasks' state.
    /// </summary>
    public class PCBottomLeftToolbarViewModel : MVVMGenericDefaultViewModel<PCTaskListViewModel>
    {
        [MVVMBiding] public int UnseenTasksCount => Model ? Model.UnseenTasksCount : 0;

        public void Initialize(PCTaskListViewModel taskListViewModel)
        {
            if (Model)
            {
                Model.EventViewModelChanged -= Refresh;
            }
            if (taskListViewModel)
            {
                taskListViewModel.EventViewModelChanged += Refresh;
            }
            Set(taskListViewModel);
        }

        private void OnDestroy()
        {
            if (Model)
            {
                Model.EventViewModelChanged -= Refresh;
            }
        }
    }
}
