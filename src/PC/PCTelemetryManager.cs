using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace PC
{
    /// <summary>
    /// Records the game's telemetry events in memory, once the game is ready to play; nothing is sent.
    /// </summary>
    [CreateAssetMenu(fileName = "PCTelemetryManager", menuName = "PC/TelemetryManager")]
    public class PCTelemetryManager : ScriptableObject
    {
        private ITimeManager TimeManager;

        public readonly List<KeyValuePair<string, object>> RecordedEvents = new List<KeyValuePair<string, object>>();

        public bool HostIsInitialized { get; private set; }

        /// <summary>
        /// The game time, in seconds, that telemetry events are stamped with.
        /// </summary>
        public decimal Telemetry_Daytime => (decimal)TimeManager.GetCurrentTime();

        [Inject]
        private void Initialize(IGameManager gameManager, ITimeManager timeManager)
        {
            TimeManager = timeManager;
            gameManager.EventGameReadyToPlay += OnGameReadyToPlay;
        }

        /// <summary>
        /// Records the event; false before the game is ready to play.
        /// </summary>
        public bool TrySetEvent(string eventName, object eventData)
        {
            if (!HostIsInitialized)
            {
                return false;
            }
            RecordedEvents.Add(new KeyValuePair<string, object>(eventName, eventData));
            return true;
        }

        private void OnGameReadyToPlay() => HostIsInitialized = true;
    }
}
