using PC.Quests;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one objective of a quest.
    /// </summary>
    public class PCQuestConditionInstanceViewModel : MVVMGenericDefaultViewModel<PCQuestConditionInstance>
    {
        /// <summary>
        /// Reads the same objective again after it changed.
        /// </summary>
        public void RefreshViewModel()
        {
            Set();
        }
    }
}
