using UnityEngine;

namespace PC.Onboarding
{
    /// <summary>
    /// An onboarding sequence as content.
    /// </summary>
    public class PCOnboardingSequenceAsset : ScriptableObject
    {
        public PCDataOnboardingSequenceTuple Data = new PCDataOnboardingSequenceTuple();
    }
}
