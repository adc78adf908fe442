using UnityEngine;

namespace PC.GameEvents
{
    /// <summary>
    /// A timer counted in game ticks.
    /// </summary>
    public class PCTimeTickBasedEvent : ScriptableObject
    {
        public int DurationTicks { get; private set; }
        public int ElapsedTicks { get; private set; }

        /// <summary>
        /// Share of the duration elapsed, from 0 to 1.
        /// </summary>
        public float Percent => DurationTicks > 0 ? Mathf.Clamp01((float)ElapsedTicks / DurationTicks) : 1f;

        public bool IsElapsed => ElapsedTicks >= DurationTicks;

        public static PCTimeTickBasedEvent Create(int durationTicks)
        {
            var timer = CreateInstance<PCTimeTickBasedEvent>();
            timer.DurationTicks = durationTicks;
            return timer;
        }

        public void Advance(int ticks) => ElapsedTicks += ticks;
    }
}
