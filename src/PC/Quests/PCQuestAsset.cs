using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Quests
{
    /// <summary>
    /// A quest as content: when it starts, the conditions that make it succeed and its reward.
    /// </summary>
    public class PCQuestAsset : ScriptableObject
    {
        /// <summary>
        /// What a success condition waits for; its target is named by <see cref="ConditionDescription.TargetId"/>.
        /// </summary>
        public enum EConditionType
        {
            PerkUnlocked,
            LawEstablished,
            EventChoiceSelected,
            FlagSet
        }

        [Serializable]
        public class ConditionDescription
        {
            public string Id;
            public string DescriptionKey;
            public EConditionType Type;
            public string TargetId;

            /// <summary>
            /// Grid indices of the tile marked on the map for this condition; negative for none.
            /// </summary>
            public int TileX = -1;
            public int TileY = -1;
            public PCQuestsLocationController.MarkerType Marker;
        }

        [Serializable]
        public class DataTuple
        {
            public string ID;
            public string NameKey;
            public string DescriptionKey;

            /// <summary>
            /// ID of the quest whose success starts this one; empty for a quest that starts with the game.
            /// </summary>
            public string PreviousQuest;

            /// <summary>
            /// A promise quest asks for the law <see cref="RequestedLaw"/> to be established.
            /// </summary>
            public bool IsPromiseQuest;
            public string RequestedLaw;

            /// <summary>
            /// IDs of the perks unlocked when the quest succeeds.
            /// </summary>
            public List<string> RewardPerks = new List<string>();
        }

        public DataTuple Data = new DataTuple();
        public List<ConditionDescription> SuccessConditionDescriptions = new List<ConditionDescription>();
    }
}
