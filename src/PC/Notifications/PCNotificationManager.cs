using System;
using System.Collections.Generic;
using PC.GameEvents;
using PC.Laws;
using PC.Quests;
using PC.TechTree;
using Zenject;

namespace PC.Notifications
{
    /// <summary>
    /// The log of what happened in the game's progression (quests started and done, perks
    /// unlocked, laws established, events waiting) that the notifications and the task list show,
    /// each entry kept until the player dismisses it.
    /// </summary>
    public class PCNotificationManager
    {
        public enum ECategory
        {
            QuestStarted,
            QuestSucceeded,
            PerkUnlocked,
            LawEstablished,
            GameEvent
        }

        /// <summary>
        /// One entry of the log: what kind it is, the text key of what it is about and the tick it came.
        /// </summary>
        public class Notification
        {
            public ECategory Category;
            public string TextKey;
            public int Tick;
        }

        private ITimeManager TimeManager;

        public readonly List<Notification> Notifications = new List<Notification>();

        public event Action<Notification> EventNotificationAdded;
        public event Action<Notification> EventNotificationRemoved;

        [Inject]
        private void Initialize(ITimeManager timeManager, PCQuestManager questManager, PCTechTreeManager techTreeManager,
            PCLawManager lawManager, PCGameEventsManager gameEventsManager)
        {
            TimeManager = timeManager;
            questManager.GetState().EventQuestStarted += quest => Add(ECategory.QuestStarted, quest.Quest.Asset.Data.NameKey);
            questManager.GetState().EventQuestSucceeded += quest =>
            {
                Dismiss(Notifications.Find(n => n.Category == ECategory.QuestStarted && n.TextKey == quest.Quest.Asset.Data.NameKey));
                Add(ECategory.QuestSucceeded, quest.Quest.Asset.Data.NameKey);
            };
            techTreeManager.GetState().EventPerkUnlocked += perk => Add(ECategory.PerkUnlocked, perk.Asset.Data.NameKey);
            lawManager.GetState().EventLawEstablished += law => Add(ECategory.LawEstablished, law.Asset.Data.NameKey);
            gameEventsManager.GetState().EventGameEventActivated += gameEvent => Add(ECategory.GameEvent, gameEvent.HubAsset.Data.TitleKey);
        }

        public void Dismiss(Notification notification)
        {
            if (Notifications.Remove(notification))
            {
                EventNotificationRemoved?.Invoke(notification);
            }
        }

        private void Add(ECategory category, string textKey)
        {
            var notification = new Notification { Category = category, TextKey = textKey, Tick = TimeManager.GameCurrentTick };
            Notifications.Add(notification);
            EventNotificationAdded?.Invoke(notification);
        }
    }
}
