using System;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// What the time manager keeps of the game time: the tick, the current and the pre-pause speed,
    /// and the events raised when they change.
    /// </summary>
    public class PCTimeManagerState : ScriptableObject
    {
        public int CurrentTick;
        public float CurrentTime;
        public int TimeScaleIndex;
        public int BeforePauseTimeScaleIndex;

        /// <summary>
        /// Raised with the new and the old speed index.
        /// </summary>
        public event Action<int, int> EventTimeChanged;
        public event Action EventTimeStarted;
        public event Action EventTimeStopped;

        public void RaiseTimeChanged(int timeScaleIndex, int oldTimeScaleIndex) => EventTimeChanged?.Invoke(timeScaleIndex, oldTimeScaleIndex);

        public void RaiseTimeStarted() => EventTimeStarted?.Invoke();

        public void RaiseTimeStopped() => EventTimeStopped?.Invoke();
    }
}
