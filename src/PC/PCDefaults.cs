using UnityEngine;

namespace PC
{
    /// <summary>
    /// The game's tuning values, read from data/.
    /// </summary>
    public class PCDefaults : ScriptableObject
    {
        /// <summary>
        /// Game seconds per tick at play speed.
        /// </summary>
        public float BaseTickFrequency;
    }
}
