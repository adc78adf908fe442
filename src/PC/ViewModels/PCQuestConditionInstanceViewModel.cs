using PC.Quests;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one objective of a quest.
    /// </summary>
    public class PCQuestConditionInstanceViewModel : MVVMGenericDefaultViewModel<PCQuestConditionInstance>
    {
        [MVVMBiding] public string Text => Model != null ? Model.DescriptionText : string.Empty;

        [MVVMBiding] public bool IsFulfilled => Model != null && Model.IsFulfilled;

        /// <summary>
        /// Reads the same objective again after it changed.
        /// </summary>
        public void RefreshViewModel()
        {
            Set();
        }
    }
}
