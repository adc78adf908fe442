using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using PC.Citizens;
using UnityEngine;
using Zenject;

namespace PC.Audio
{
    /// <summary>
    /// The game's audio: applies the player's volumes, switches the FMOD snapshot the UI asks for
    /// ("Pause", "Default"...), and gives the ambient sound components their tuning and listener.
    /// </summary>
    public class PCAudioManager : MonoBehaviour
    {
        public static PCAudioManager Instance { get; private set; }

        [SerializeField] private PCAudioDefaults AudioDefaults;
        public PCAudioModuleBuildingSounds AudioModuleBuildingSounds;

        /// <summary>
        /// Logs the ambients in the listener's range on each snapshot change.
        /// </summary>
        public bool ShowAdditionalDebugLogs;

        [Inject(Id = "CoreEventAudioSnapshotChanged")] private PCCoreEventStringParameter CoreEventAudioSnapshotChanged;

        private readonly List<string> BuildingAmbientsInRange = new List<string>();
        private AudioListener ActiveAudioListener;
        private EventInstance CurrentSnapshot;
        private bool IsSnapshotPlaying;

        [Inject] public PCCoroutineManager CoroutineManager { get; private set; }
        [Inject] public PCCitizenManager CitizenManager { get; private set; }

        public string CurrentSnapshotName { get; private set; }

        /// <summary>
        /// Raised to ask the ambient sound components to report themselves through <see cref="AddBuildingAmbientInRange"/>.
        /// </summary>
        public event Action EventProvideAdditionalDebugData;

        private void Awake()
        {
            Instance = this;
        }

        [Inject]
        private void Initialize()
        {
            CoreEventAudioSnapshotChanged.Event += SetSnapshot;
        }

        private void Start()
        {
            foreach (var mixerGroup in AudioDefaults.MixerGroups)
            {
                mixerGroup.LoadVolume();
            }
        }

        public PCAudioDefaults GetAudioDefaults() => AudioDefaults;

        public AudioListener GetActiveAudioListener()
        {
            if (!ActiveAudioListener || !ActiveAudioListener.isActiveAndEnabled)
            {
                ActiveAudioListener = FindObjectOfType<AudioListener>();
            }
            return ActiveAudioListener;
        }

        public void AddBuildingAmbientInRange(string ambientDescription) => BuildingAmbientsInRange.Add(ambientDescription);

        /// <summary>
        /// Stops the running snapshot and starts the one of that name; a name with no snapshot
        /// (the default mix) only stops it.
        /// </summary>
        public void SetSnapshot(string snapshotName)
        {
            if (snapshotName == CurrentSnapshotName)
            {
                return;
            }
            CurrentSnapshotName = snapshotName;
            if (IsSnapshotPlaying)
            {
                CurrentSnapshot.stop(STOP_MODE.ALLOWFADEOUT);
                CurrentSnapshot.release();
                IsSnapshotPlaying = false;
            }
            var snapshot = AudioDefaults.Snapshots.FirstOrDefault(s => s.Name == snapshotName);
            if (snapshot != null)
            {
                CurrentSnapshot = RuntimeManager.CreateInstance(snapshot.Snapshot);
                CurrentSnapshot.start();
                IsSnapshotPlaying = true;
            }
            if (ShowAdditionalDebugLogs)
            {
                BuildingAmbientsInRange.Clear();
                EventProvideAdditionalDebugData?.Invoke();
                Debug.Log($"Audio snapshot {snapshotName}; ambients in range: {string.Join(", ", BuildingAmbientsInRange)}");
            }
        }

        private void OnDestroy()
        {
            if (CoreEventAudioSnapshotChanged)
            {
                CoreEventAudioSnapshotChanged.Event -= SetSnapshot;
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
