using UnityEngine;

namespace PC.Onboarding
{
    /// <summary>
    /// An onboarding sequence of the running game, shown or not yet.
    /// </summary>
    public class PCOnboardingSequence : ScriptableObject
    {
        public PCOnboardingSequenceAsset Asset { get; private set; }

        public static PCOnboardingSequence Create(PCOnboardingSequenceAsset asset)
        {
            var sequence = CreateInstance<PCOnboardingSequence>();
            sequence.name = asset.Data.ID;
            sequence.Asset = asset;
            return sequence;
        }
    }
}
