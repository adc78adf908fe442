/*
 * Binds the quest manager's active quests for display. Injection subscribes Set to the show-quests
 * event, so each time that event is raised the view model rebinds to the manager it carries. Set
 * moves the quest state subscriptions from the old manager to the new one, and each of those
 * events refreshes the bindings.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Quests;
using PC.UI;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the quests being followed: set to the quest manager that the show-quests
    /// event carries, and refreshed whenever a quest starts or succeeds or one of its objectives
    /// is done.
    /// </summary>
    public class PCQuestsViewModel : MVVMGenericDefaultViewModel<PCQuestManager>
    {
        private PCUIEventShowQuestsView EventShowQuestsView;

        /// <summary>
        /// Read fresh from the manager's state on each access, with an empty list when there is no
        /// manager.
        /// </summary>
        [MVVMBiding] public List<PCQuestInstance> ActiveQuests => Model ? Model.GetState().ActiveQuestInstances.ToList() : new List<PCQuestInstance>();

        [Inject]
        private void Initialize(PCUIEventShowQuestsView eventShowQuestsView)
        {
            EventShowQuestsView = eventShowQuestsView;
            EventShowQuestsView.Event += Set;
        }

        public override void Set(PCQuestManager model)
        {
            // This is a Unity object check: a missing or destroyed manager is skipped.
            if (Model)
            {
                Model.GetState().EventQuestStarted -= OnQuestChanged;
                Model.GetState().EventQuestSucceeded -= OnQuestChanged;
                Model.GetState().EventQuestConditionFulfilled -= OnConditionFulfilled;
            }
            if (model)
            {
                model.GetState().EventQuestStarted += OnQuestChanged;
                model.GetState().EventQuestSucceeded += OnQuestChanged;
                model.GetState().EventQuestConditionFulfilled += OnConditionFulfilled;
            }
            base.Set(model);
        }

        private void OnQuestChanged(PCQuestInstance questInstance)
        {
            Refresh();
        }

        private void OnConditionFulfilled(PCQuestConditionInstance condition)
        {
            Refresh();
        }

        private void OnDestroy()
        {
            // The event view may already be destroyed at teardown, in which case nothing is
            // removed.
            if (EventShowQuestsView)
            {
                EventShowQuestsView.Event -= Set;
            }
        }
    }
}
