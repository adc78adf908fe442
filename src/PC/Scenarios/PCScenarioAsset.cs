using System.Collections.Generic;
using PC.ContentLock;
using UnityEngine;

namespace PC.Scenarios
{
    /// <summary>
    /// How a game starts: whether it opens with the prologue and which content it locks from the start.
    /// </summary>
    public class PCScenarioAsset : ScriptableObject
    {
        /// <summary>
        /// Whether the game opens with the prologue's intro sequence.
        /// </summary>
        public bool AvailableForShowProgression;

        public List<PCContentLockManagerState.EContentLockType> ContentLocks = new List<PCContentLockManagerState.EContentLockType>();
    }
}
