/*
 * Holds one run of a quest: the tick it began at and one condition instance per success condition
 * of the quest's asset, and judges success from those conditions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.Quests
{
    /// <summary>
    /// A started quest: its conditions and whether all of them are fulfilled.
    /// </summary>
    public class PCQuestInstance : ScriptableObject
    {
        public PCQuest Quest { get; private set; }
        public int StartTick { get; private set; }
        public List<PCQuestConditionInstance> Conditions { get; } = new List<PCQuestConditionInstance>();

        /// <summary>
        /// All is true on an empty list, so a quest whose asset lists no success conditions counts
        /// as succeeded straight away.
        /// </summary>
        public bool IsSucceeded => Conditions.All(condition => condition.IsFulfilled);

        public static PCQuestInstance Create(PCQuest quest, int startTick)
        {
            var instance = CreateInstance<PCQuestInstance>();
            instance.name = quest.name;
            instance.Quest = quest;
            instance.StartTick = startTick;
            foreach (var description in quest.Asset.SuccessConditionDescriptions)
            {
                // Each condition keeps a reference back to this instance.
                instance.Conditions.Add(new PCQuestConditionInstance(instance, description));
            }
            return instance;
        }
    }
}
