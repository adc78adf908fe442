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
        public PCTimeMilestone TimeMilestone = new PCTimeMilestone();

        /// <summary>
        /// Raised with the new and the old speed index.
        /// </summary>
        public event Action<int, int> EventTimeChanged;
        public event Action EventTimeStarted;
        public event Action EventTimeStopped;
        public event Action EventSkipEnabled;
        public event Action EventSkipDisabled;

        /// <summary>
        /// Raised each tick with the ticks done in the current milestone.
        /// </summary>
        public event Action<int> StateTimeMilestoneProgressUpdated;

        /// <summary>
        /// Raised with the new milestone's number when one ends.
        /// </summary>
        public event Action<int> StateTimeMilestoneUpdated;

        public void RaiseTimeChanged(int timeScaleIndex, int oldTimeScaleIndex) => EventTimeChanged?.Invoke(timeScaleIndex, oldTimeScaleIndex);

        public void RaiseTimeStarted() => EventTimeStarted?.Invoke();

        public void RaiseTimeStopped() => EventTimeStopped?.Invoke();

        public void RaiseSkipEnabled() => EventSkipEnabled?.Invoke();

        public void RaiseSkipDisabled() => EventSkipDisabled?.Invoke();

        public void RaiseMilestoneProgressUpdated(int progress) => StateTimeMilestoneProgressUpdated?.Invoke(progress);

        public void RaiseMilestoneUpdated(int milestone) => StateTimeMilestoneUpdated?.Invoke(milestone);
    }
}
