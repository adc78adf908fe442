using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace PC
{
    /// <summary>
    /// Advances the game time each frame at the chosen speed, counts the ticks and calls the
    /// registered clients on theirs. Speed indices: -2 pause, -1 play, 0 and up the fast-forward levels
    /// (the fast-forward button's click index is one of them).
    /// </summary>
    public class PCTimeManager : MonoBehaviour, ITimeManager
    {
        [Inject] private PCDefaults Defaults;
        [Inject] private Citizens.PCCitizenScheduleManager ScheduleManager;

        /// <summary>
        /// Game speed for each speed index, from the pause index up.
        /// </summary>
        [SerializeField] private List<float> TimeScaleMultipliers = new List<float> { 0f, 1f, 2f, 3f };

        private readonly Dictionary<ITimeClient, int> Clients = new Dictionary<ITimeClient, int>();
        private PCTimeManagerState State;
        private float TickAccumulator;
        private bool IsRunning;

        /// <summary>
        /// The tick until which time runs at the top speed (a skipped or fast-forwarded phase), or -1.
        /// </summary>
        private int MaxForwardUntilTick = -1;
        private bool IsSkipping;

        public int GetPauseTimeScale => -2;
        public int GetPlayTimeScale => -1;
        public int GetFastForwardLevel1Scale => 0;
        public int GetFastForwardLevel2Scale => 1;
        public int GetBeforePauseTimeScale => GetState().BeforePauseTimeScaleIndex;

        public int GameCurrentTick => GetState().CurrentTick;
        public float TickDeltaTime { get; private set; }
        public bool GetTimePaused => GetState().TimeScaleIndex <= GetPauseTimeScale;
        public bool WasTickAtCurrentFrame { get; private set; }

        public PCTimeManagerState GetState()
        {
            if (!State)
            {
                State = ScriptableObject.CreateInstance<PCTimeManagerState>();
                State.TimeScaleIndex = GetPlayTimeScale;
                State.BeforePauseTimeScaleIndex = GetPlayTimeScale;
            }
            return State;
        }

        public float GetCurrentTime() => GetState().CurrentTime;

        public int GetTicksPerDay() => ScheduleManager.CycleTicks;

        public int GetCurrentDay() => GameCurrentTick / Mathf.Max(1, GetTicksPerDay());

        /// <summary>
        /// The tick at which the day's current phase ends.
        /// </summary>
        private int GetPhaseEndTick()
        {
            ScheduleManager.SetTick(GameCurrentTick);
            return GameCurrentTick + ScheduleManager.TicksToPhaseEnd;
        }

        /// <summary>
        /// Sets the clock to the given tick and time and lets it run from the next frame.
        /// </summary>
        public void StartTime(int tick, float time)
        {
            GetState().CurrentTick = tick;
            GetState().CurrentTime = time;
            GetState().TimeMilestone.TicksPerMilestone = Defaults.Data.BaseTicksPerMilestone;
            GetState().TimeMilestone.Milestone = tick / Mathf.Max(1, Defaults.Data.BaseTicksPerMilestone);
            GetState().TimeMilestone.Progress = tick % Mathf.Max(1, Defaults.Data.BaseTicksPerMilestone);
            TickAccumulator = 0f;
            MaxForwardUntilTick = -1;
            IsSkipping = false;
            IsRunning = true;
        }

        public void StopTime()
        {
            IsRunning = false;
            TickDeltaTime = 0f;
            WasTickAtCurrentFrame = false;
        }

        #region Speed

        /// <summary>
        /// Pauses, remembering the speed to come back to unless the game is paused already.
        /// </summary>
        public void Pause(bool notify)
        {
            if (!GetTimePaused)
            {
                GetState().BeforePauseTimeScaleIndex = GetState().TimeScaleIndex;
            }
            SetTimeScale(GetPauseTimeScale, notify);
        }

        public void Play(bool notify) => SetTimeScale(GetPlayTimeScale, notify);

        public void SetFastForward(int timeScaleIndex, bool notify) => SetTimeScale(timeScaleIndex, notify);

        /// <summary>
        /// Returns to the speed held before the last pause.
        /// </summary>
        public void SetBeforePauseTime() => SetTimeScale(GetState().BeforePauseTimeScaleIndex, true);

        /// <summary>
        /// Runs the rest of the current phase at the top speed, with the skip effect shown.
        /// </summary>
        public void SkipPhase()
        {
            MaxForwardUntilTick = GetPhaseEndTick();
            IsSkipping = true;
            GetState().RaiseSkipEnabled();
        }

        /// <summary>
        /// Runs the rest of the current (leisure) phase at the top speed.
        /// </summary>
        public void SetLeisurePhaseMaxForward() => MaxForwardUntilTick = GetPhaseEndTick();

        private void SetTimeScale(int timeScaleIndex, bool notify)
        {
            var state = GetState();
            timeScaleIndex = Mathf.Clamp(timeScaleIndex, GetPauseTimeScale, GetPauseTimeScale + TimeScaleMultipliers.Count - 1);
            int oldTimeScaleIndex = state.TimeScaleIndex;
            bool wasPaused = GetTimePaused;
            state.TimeScaleIndex = timeScaleIndex;
            if (notify)
            {
                state.RaiseTimeChanged(timeScaleIndex, oldTimeScaleIndex);
            }
            if (wasPaused && !GetTimePaused)
            {
                state.RaiseTimeStarted();
            }
            else if (!wasPaused && GetTimePaused)
            {
                state.RaiseTimeStopped();
            }
        }

        #endregion

        #region Clients

        public void RegisterClient(ITimeClient client, int tickFrequency) => Clients[client] = Mathf.Max(1, tickFrequency);

        public void UnregisterClient(ITimeClient client) => Clients.Remove(client);

        #endregion

        private void Update()
        {
            WasTickAtCurrentFrame = false;
            if (!IsRunning)
            {
                TickDeltaTime = 0f;
                return;
            }
            var state = GetState();
            float multiplier = TimeScaleMultipliers[state.TimeScaleIndex - GetPauseTimeScale];
            TickDeltaTime = Time.deltaTime * (MaxForwardUntilTick >= 0 && multiplier > 0f ? TimeScaleMultipliers.Max() : multiplier);
            state.CurrentTime += TickDeltaTime;
            TickAccumulator += TickDeltaTime;
            while (TickAccumulator >= Defaults.BaseTickFrequency)
            {
                TickAccumulator -= Defaults.BaseTickFrequency;
                state.CurrentTick++;
                WasTickAtCurrentFrame = true;
                AdvanceMilestone(state);
                if (state.CurrentTick >= MaxForwardUntilTick && MaxForwardUntilTick >= 0)
                {
                    MaxForwardUntilTick = -1;
                    if (IsSkipping)
                    {
                        IsSkipping = false;
                        state.RaiseSkipDisabled();
                    }
                }
                foreach (var client in Clients.ToList())
                {
                    if (state.CurrentTick % client.Value == 0 && Clients.ContainsKey(client.Key))
                    {
                        client.Key.OnTick(client.Value);
                    }
                }
            }
        }

        private static void AdvanceMilestone(PCTimeManagerState state)
        {
            var milestone = state.TimeMilestone;
            milestone.Progress = state.CurrentTick % Mathf.Max(1, milestone.TicksPerMilestone);
            if (milestone.Progress == 0)
            {
                milestone.Milestone++;
                state.RaiseMilestoneUpdated(milestone.Milestone);
            }
            else
            {
                state.RaiseMilestoneProgressUpdated(milestone.Progress);
            }
        }
    }
}
