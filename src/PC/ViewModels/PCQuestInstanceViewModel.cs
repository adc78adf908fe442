using System.Collections.Generic;
using PC.Quests;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one started quest: its name and its objectives, read again each time it is
    /// set so that objectives done since show as done.
    /// </summary>
    public class PCQuestInstanceViewModel : MVVMGenericDefaultViewModel<PCQuestInstance>
    {
        [MVVMBiding] public string Name => Model ? Model.Quest.Name : string.Empty;

        [MVVMBiding] public List<PCQuestConditionInstance> Objectives => Model ? new List<PCQuestConditionInstance>(Model.Conditions) : new List<PCQuestConditionInstance>();
    }
}
