using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace PC
{
    /// <summary>
    /// Advances the game time each frame at the chosen speed, counts the ticks and calls the
    /// registered clients on theirs. Speed indices: 0 pause, 1 play, 2 and 3 the fast-forward levels.
    /// </summary>
    public class PCTimeManager : MonoBehaviour, ITimeManager
    {
        [Inject] private PCDefaults Defaults;

        /// <summary>
        /// Game speed for each speed index.
        /// </summary>
        [SerializeField] private List<float> TimeScaleMultipliers = new List<float> { 0f, 1f, 2f, 3f };

        private readonly Dictionary<ITimeClient, int> Clients = new Dictionary<ITimeClient, int>();
        private PCTimeManagerState State;
        private float TickAccumulator;
        private bool IsRunning;

        public int GetPauseTimeScale => 0;
        public int GetPlayTimeScale => 1;
        public int GetFastForwardLevel1Scale => 2;
        public int GetFastForwardLevel2Scale => 3;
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

        /// <summary>
        /// Sets the clock to the given tick and time and lets it run from the next frame.
        /// </summary>
        public void StartTime(int tick, float time)
        {
            GetState().CurrentTick = tick;
            GetState().CurrentTime = time;
            TickAccumulator = 0f;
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

        private void SetTimeScale(int timeScaleIndex, bool notify)
        {
            var state = GetState();
            timeScaleIndex = Mathf.Clamp(timeScaleIndex, 0, TimeScaleMultipliers.Count - 1);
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
            TickDeltaTime = Time.deltaTime * TimeScaleMultipliers[state.TimeScaleIndex];
            state.CurrentTime += TickDeltaTime;
            TickAccumulator += TickDeltaTime;
            while (TickAccumulator >= Defaults.BaseTickFrequency)
            {
                TickAccumulator -= Defaults.BaseTickFrequency;
                state.CurrentTick++;
                WasTickAtCurrentFrame = true;
                foreach (var client in Clients.ToList())
                {
                    if (state.CurrentTick % client.Value == 0 && Clients.ContainsKey(client.Key))
                    {
                        client.Key.OnTick(client.Value);
                    }
                }
            }
        }
    }
}
