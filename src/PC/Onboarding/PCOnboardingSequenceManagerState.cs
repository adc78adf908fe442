using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.Onboarding
{
    /// <summary>
    /// The onboarding of the running game: its sequences, those already shown and the one running.
    /// One sequence runs at a time; each is shown once unless asked again on purpose.
    /// </summary>
    public class PCOnboardingSequenceManagerState : ScriptableObject
    {
        private PCOnboardingSequenceManager Manager;

        public readonly List<PCOnboardingSequence> Sequences = new List<PCOnboardingSequence>();
        public readonly HashSet<string> ShownSequenceIds = new HashSet<string>();

        public PCOnboardingSequenceInstance CurrentSequence { get; private set; }

        public bool WasFinishEventInvokedForInstituteSequence;

        public static PCOnboardingSequenceManagerState Create(PCOnboardingSequenceManager manager)
        {
            var state = CreateInstance<PCOnboardingSequenceManagerState>();
            state.Manager = manager;
            return state;
        }

        /// <summary>
        /// Starts the sequence of that key unless onboarding is off, another sequence runs, or it
        /// was shown already and <paramref name="allowRepeat"/> is not set.
        /// </summary>
        public bool TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey key, bool allowRepeat = false)
        {
            var sequence = Sequences.FirstOrDefault(s => s.Asset.Data.StartingKey == key);
            if (!sequence || CurrentSequence || Manager.IsOnboardingSkipped()
                || (!allowRepeat && ShownSequenceIds.Contains(sequence.Asset.Data.ID)))
            {
                return false;
            }
            ShownSequenceIds.Add(sequence.Asset.Data.ID);
            CurrentSequence = PCOnboardingSequenceInstance.Create(sequence);
            Manager.SetContentLocks(sequence.Asset.Data.ContentLocks, true);
            Manager.EventOnboardingSequenceTriggered.Invoke(CurrentSequence);
            return true;
        }

        /// <summary>
        /// Ends the running sequence, as its window's last step is closed.
        /// </summary>
        public void FinishCurrentSequence()
        {
            var finished = CurrentSequence;
            if (!finished)
            {
                return;
            }
            CurrentSequence = null;
            Manager.SetContentLocks(finished.OnboardingSequence.Asset.Data.ContentLocks, false);
            Manager.EventOnboardingSequenceFinished.Invoke(finished);
        }

        public void Clear()
        {
            Sequences.Clear();
            ShownSequenceIds.Clear();
            CurrentSequence = null;
            WasFinishEventInvokedForInstituteSequence = false;
        }
    }
}
