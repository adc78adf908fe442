using System.Collections.Generic;
using UnityEngine;

namespace PC.GameEvents
{
    /// <summary>
    /// A game event that has happened: which of its choices are available, and the one chosen
    /// once the player decides.
    /// </summary>
    public class PCGameEventInstance : ScriptableObject
    {
        private PCGameEventsManager Manager;

        public PCGameEventAsset HubAsset { get; private set; }
        public Dictionary<PCGameEventChoiceAsset, bool> ChoicesAvailability { get; } = new Dictionary<PCGameEventChoiceAsset, bool>();
        public PCGameEventChoiceAsset SelectedChoice { get; private set; }
        public bool IsFinished { get; private set; }

        public static PCGameEventInstance Create(PCGameEventsManager manager, PCGameEventAsset asset)
        {
            var instance = CreateInstance<PCGameEventInstance>();
            instance.name = asset.Data.ID;
            instance.Manager = manager;
            instance.HubAsset = asset;
            instance.RefreshChoicesAvailability();
            return instance;
        }

        public void RefreshChoicesAvailability()
        {
            foreach (var choice in HubAsset.ChoicesReadOnly)
            {
                ChoicesAvailability[choice] = Manager.IsChoiceAvailable(choice);
            }
        }

        /// <summary>
        /// Records the choice, applies what it does when <paramref name="applyOutcome"/> is set and
        /// ends the event when <paramref name="finishEvent"/> is set. An unavailable choice is refused.
        /// </summary>
        public bool SelectChoice(PCGameEventChoiceAsset choice, bool applyOutcome, bool finishEvent)
        {
            if (IsFinished || !ChoicesAvailability.TryGetValue(choice, out var available) || !available)
            {
                return false;
            }
            SelectedChoice = choice;
            Manager.GetState().SelectedChoiceIds.Add(choice.Data.ID);
            if (applyOutcome)
            {
                Manager.ApplyChoice(choice);
            }
            if (finishEvent)
            {
                Finish();
            }
            return true;
        }

        /// <summary>
        /// Ends the event, chosen or dismissed.
        /// </summary>
        public void Finish()
        {
            if (IsFinished)
            {
                return;
            }
            IsFinished = true;
            Manager.OnEventFinished(this);
        }
    }
}
