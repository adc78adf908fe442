/*
 * Wraps an onboarding sequence in a runtime ScriptableObject and reads its ID and camera lock from
 * the sequence asset's data.
 */
using UnityEngine;

namespace PC.Onboarding
{
    /// <summary>
    /// An onboarding sequence running now.
    /// </summary>
    public class PCOnboardingSequenceInstance : ScriptableObject
    {
        public PCOnboardingSequence OnboardingSequence { get; private set; }

        /// <summary>
        /// Both values are read through the sequence on every access, so Create must have set it
        /// first, or these throw NullReferenceException.
        /// </summary>
        public string ID => OnboardingSequence.Asset.Data.ID;
        public bool LockCamera => OnboardingSequence.Asset.Data.LockCamera;

        public static PCOnboardingSequenceInstance Create(PCOnboardingSequence sequence)
        {
            var instance = CreateInstance<PCOnboardingSequenceInstance>();
            instance.name = sequence.name;
            instance.OnboardingSequence = sequence;
            return instance;
        }
    }
}
