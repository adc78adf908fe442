using System.Collections.Generic;
using System.Linq;
using PC.ContentLock;
using UnityEngine;
using VM;
using Zenject;

namespace PC.Onboarding
{
    /// <summary>
    /// Holds the onboarding sequences of a new game and tells when one starts and finishes; a
    /// running sequence locks the content its data names. A game started before its intro's end
    /// starts the sequence of that moment once the intro delay has passed.
    /// </summary>
    [CreateAssetMenu(fileName = "PCOnboardingSequenceManager", menuName = "PC/Onboarding/OnboardingSequenceManager")]
    public class PCOnboardingSequenceManager : ScriptableObject, ITimeClient
    {
        /// <summary>
        /// Event asset carrying an onboarding sequence instance.
        /// </summary>
        public class SequenceEvent : VMEventOneParameter<PCOnboardingSequenceInstance>
        {
        }

        [Inject] private PCContentLockManager ContentLockManager;
        [Inject] private ITimeManager TimeManager;
        [Inject] private PCDefaults Defaults;

        [SerializeField] private PCAssetSet<PCOnboardingSequenceAsset> SequenceSet = new PCAssetSet<PCOnboardingSequenceAsset>();

        private PCOnboardingSequenceManagerState State;
        private SequenceEvent SequenceTriggered;
        private SequenceEvent SequenceFinished;

        public SequenceEvent EventOnboardingSequenceTriggered => SequenceTriggered ? SequenceTriggered : SequenceTriggered = CreateInstance<SequenceEvent>();
        public SequenceEvent EventOnboardingSequenceFinished => SequenceFinished ? SequenceFinished : SequenceFinished = CreateInstance<SequenceEvent>();

        public PCOnboardingSequenceManagerState GetState()
        {
            if (!State)
            {
                State = PCOnboardingSequenceManagerState.Create(this);
            }
            return State;
        }

        /// <summary>
        /// Makes every sequence of the sequence set available again, none running (the scenario's
        /// set-up clears the content locks), and waits for the intro's end while it is ahead.
        /// </summary>
        public void SetUpNewGame()
        {
            var state = GetState();
            state.Clear();
            state.Sequences.AddRange(SequenceSet.GetAssets().Select(PCOnboardingSequence.Create));
            if (TimeManager.GameCurrentTick < Defaults.IntroDelayTicks())
            {
                TimeManager.RegisterClient(this, 1);
            }
        }

        public void OnTick(int tickFrequency)
        {
            if (TimeManager.GameCurrentTick > Defaults.IntroDelayTicks())
            {
                TimeManager.UnregisterClient(this);
                GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.IntroFinished);
            }
        }

        public bool IsOnboardingSkipped() =>
            VMUserPrefsManager.HasKey(PCUserPrefsKeys.OnboardingSkippedKey) && VMUserPrefsManager.GetValue(PCUserPrefsKeys.OnboardingSkippedKey);

        public void SetContentLocks(IEnumerable<PCContentLockManagerState.EContentLockType> lockTypes, bool active)
        {
            foreach (var lockType in lockTypes)
            {
                ContentLockManager.SetLockActive(lockType, active);
            }
        }
    }
}
