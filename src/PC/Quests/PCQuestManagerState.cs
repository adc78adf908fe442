using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Quests
{
    /// <summary>
    /// The quests of the running game: all of them by ID, the started and the succeeded ones, and
    /// whether quests are held (while a story chapter is shown).
    /// </summary>
    public class PCQuestManagerState : ScriptableObject
    {
        public readonly Dictionary<string, PCQuest> QuestsById = new Dictionary<string, PCQuest>();
        public readonly List<PCQuestInstance> ActiveQuestInstances = new List<PCQuestInstance>();
        public readonly List<PCQuestInstance> SucceededQuestInstances = new List<PCQuestInstance>();

        /// <summary>
        /// While true, quests neither progress nor succeed.
        /// </summary>
        public bool QuestsBlocked;

        public PCQuestsLocationController LocationController;

        public event Action<PCQuestInstance> EventQuestStarted;
        public event Action<PCQuestInstance> EventQuestSucceeded;

        /// <summary>
        /// Raised with the condition that has just become fulfilled.
        /// </summary>
        public event Action<PCQuestConditionInstance> EventQuestConditionFulfilled;

        public void RaiseQuestStarted(PCQuestInstance instance) => EventQuestStarted?.Invoke(instance);
        public void RaiseQuestSucceeded(PCQuestInstance instance) => EventQuestSucceeded?.Invoke(instance);
        public void RaiseQuestConditionFulfilled(PCQuestConditionInstance condition) => EventQuestConditionFulfilled?.Invoke(condition);
    }
}
