using PC.Onboarding;
using UI;
using UnityEngine;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the onboarding window: the sequence that runs, shown step by step. The window
    /// opens when a sequence starts; going on past the last step ends the sequence and closes it.
    /// </summary>
    public class PCOnboardingSequenceViewModel : MVVMGenericDefaultViewModel<PCOnboardingSequenceInstance>
    {
        [SerializeField] private PCUIOnboardingWindowController Window;

        private PCOnboardingSequenceManager OnboardingSequenceManager;
        private int StepIndex;

        [MVVMBiding] public string StepText => Model && StepIndex < Model.OnboardingSequence.Asset.Data.StepKeys.Count
            ? Model.OnboardingSequence.Asset.Data.StepKeys[StepIndex].GetTranslationFromId()
            : string.Empty;

        [Inject]
        private void Initialize(PCOnboardingSequenceManager onboardingSequenceManager)
        {
            OnboardingSequenceManager = onboardingSequenceManager;
            OnboardingSequenceManager.EventOnboardingSequenceTriggered.Event += OnSequenceTriggered;
            OnboardingSequenceManager.EventOnboardingSequenceFinished.Event += OnSequenceFinished;
        }

        /// <summary>
        /// Shows the next step, or ends the sequence after its last one.
        /// </summary>
        public void NextStep()
        {
            if (!Model)
            {
                return;
            }
            if (++StepIndex < Model.OnboardingSequence.Asset.Data.StepKeys.Count)
            {
                Refresh();
                return;
            }
            OnboardingSequenceManager.GetState().FinishCurrentSequence();
        }

        private void OnSequenceTriggered(PCOnboardingSequenceInstance sequence)
        {
            StepIndex = 0;
            Set(sequence);
            Window.Show();
        }

        private void OnSequenceFinished(PCOnboardingSequenceInstance sequence)
        {
            if (Window.IsShown)
            {
                Window.Hide();
            }
        }

        private void OnDestroy()
        {
            if (OnboardingSequenceManager)
            {
                OnboardingSequenceManager.EventOnboardingSequenceTriggered.Event -= OnSequenceTriggered;
                OnboardingSequenceManager.EventOnboardingSequenceFinished.Event -= OnSequenceFinished;
            }
        }
    }
}
