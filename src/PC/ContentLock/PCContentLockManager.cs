using System;
using System.Linq;
using UnityEngine;

namespace PC.ContentLock
{
    /// <summary>
    /// Locks and unlocks parts of the game and calls the listeners of a part when its lock changes.
    /// </summary>
    public class PCContentLockManager
    {
        private PCContentLockManagerState State;

        public PCContentLockManagerState GetState()
        {
            if (!State)
            {
                State = ScriptableObject.CreateInstance<PCContentLockManagerState>();
            }
            return State;
        }

        public bool IsLockTypeActive(PCContentLockManagerState.EContentLockType lockType) => GetState().IsLockTypeActive(lockType);

        public void AddLockChangeCallback(PCContentLockManagerState.EContentLockType lockType, Action<bool> callback)
        {
            var callbacks = GetState().LockChangeCallbacks;
            callbacks.TryGetValue(lockType, out var existing);
            callbacks[lockType] = existing + callback;
        }

        /// <summary>
        /// Adds one lock of the type, or takes one away; listeners hear when the part turns locked or unlocked.
        /// </summary>
        public void SetLockActive(PCContentLockManagerState.EContentLockType lockType, bool active)
        {
            var state = GetState();
            bool wasActive = state.IsLockTypeActive(lockType);
            state.LockCounts.TryGetValue(lockType, out var count);
            state.LockCounts[lockType] = Mathf.Max(0, count + (active ? 1 : -1));
            bool isActive = state.IsLockTypeActive(lockType);
            if (isActive != wasActive && state.LockChangeCallbacks.TryGetValue(lockType, out var callback))
            {
                callback?.Invoke(isActive);
            }
        }

        /// <summary>
        /// Unlocks every part, telling the listeners of those that were locked.
        /// </summary>
        public void ClearLocks()
        {
            foreach (var lockType in GetState().LockCounts.Keys.ToList())
            {
                while (IsLockTypeActive(lockType))
                {
                    SetLockActive(lockType, false);
                }
            }
        }
    }
}
