using System.Collections.Generic;
using UnityEngine;

namespace PC.GameEvents
{
    /// <summary>
    /// The flags that game happenings set for game events and quests to react to; an event that
    /// needs a flag uses it up when it starts.
    /// </summary>
    [CreateAssetMenu(fileName = "PCGameEventsFlagsController", menuName = "PC/GameEvents/FlagsController")]
    public class PCGameEventsFlagsController : ScriptableObject
    {
        /// <summary>
        /// The flag set when an expedition comes back.
        /// </summary>
        [SerializeField] private string ExpeditionReturnFlag;

        private readonly HashSet<string> Flags = new HashSet<string>();

        public bool HasFlag(string flag) => Flags.Contains(flag);

        public void AddFlag(string flag)
        {
            if (!string.IsNullOrEmpty(flag))
            {
                Flags.Add(flag);
            }
        }

        /// <summary>
        /// Removes the flag; false when it wasn't set.
        /// </summary>
        public bool TryUseFlag(string flag) => Flags.Remove(flag);

        /// <summary>
        /// Sets the expedition return flag, when the game names one.
        /// </summary>
        public void AddExpeditionReturnFlagIfAllowed() => AddFlag(ExpeditionReturnFlag);

        public void ClearFlags() => Flags.Clear();
    }
}
