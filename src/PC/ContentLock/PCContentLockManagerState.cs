using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.ContentLock
{
    /// <summary>
    /// Which parts of the game are locked now (by the scenario or a running onboarding sequence),
    /// and who listens for each part. A part stays locked while anything still locks it.
    /// </summary>
    public class PCContentLockManagerState : ScriptableObject
    {
        public enum EContentLockType
        {
            Tutorial,
            ActionPanel,
            PanelCitizens,
            Task,
            TribePanel,
            TribeRelations,
            Laws,
            LawTree,
            TechlTreeView,
            TechTree,
            NoTechTree,
            Districts,
            NoDistricts,
            HideBottomRightButtons
        }

        public readonly Dictionary<EContentLockType, int> LockCounts = new Dictionary<EContentLockType, int>();
        public readonly Dictionary<EContentLockType, Action<bool>> LockChangeCallbacks = new Dictionary<EContentLockType, Action<bool>>();

        public bool IsLockTypeActive(EContentLockType lockType) => LockCounts.TryGetValue(lockType, out var count) && count > 0;
    }
}
