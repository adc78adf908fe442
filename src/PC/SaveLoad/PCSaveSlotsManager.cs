using System.Collections.Generic;
using System.IO;
using System.Linq;
using PC.StoryChapters;
using UnityEngine;
using VM;
using Zenject;

namespace PC.SaveLoad
{
    /// <summary>
    /// The save slots over the game manager's saves: lists them, writes the quick save, and
    /// writes an autosave every few minutes of unblocked play and whenever a story chapter opens.
    /// </summary>
    public class PCSaveSlotsManager : MonoBehaviour
    {
        public const string AutoSaveId = "AutoSave";

        [Inject] private PCGameManager GameManager;
        [Inject] private PCDefaults Defaults;
        [Inject] private PCStoryChaptersManager StoryChaptersManager;

        private PCSaveSlotsManagerState State;
        private float SecondsSinceAutoSave;

        /// <summary>
        /// Set while the save being written is an autosave, until the save indicator has read it.
        /// </summary>
        public bool LastSaveIsAutoSave { get; set; }

        /// <summary>
        /// While set (a blocking window is open), the time to the next autosave doesn't run.
        /// </summary>
        public bool IsAutoSaveUpdateLocked { get; set; }

        public PCSaveSlotsManagerState GetState()
        {
            if (!State)
            {
                State = ScriptableObject.CreateInstance<PCSaveSlotsManagerState>();
            }
            return State;
        }

        [Inject]
        private void Initialize()
        {
            StoryChaptersManager.GetState().EventNonSerializedStoryChapterChanged += OnStoryChapterChanged;
        }

        /// <summary>
        /// The ids of the saves on disk, newest first.
        /// </summary>
        public List<string> GetSaveSlots()
        {
            var folder = Path.GetDirectoryName(PCGameSaveData.GetPath(AutoSaveId));
            return !Directory.Exists(folder)
                ? new List<string>()
                : new DirectoryInfo(folder).GetFiles("*.json").OrderByDescending(file => file.LastWriteTimeUtc)
                    .Select(file => Path.GetFileNameWithoutExtension(file.Name)).ToList();
        }

        public void SaveQuickSave()
        {
            LastSaveIsAutoSave = false;
            GameManager.Save(GameManager.GetQuickSaveID);
        }

        /// <summary>
        /// Sets the minutes between autosaves.
        /// </summary>
        public void SetFrequency(int minutes) => VMUserPrefsManager.SetValue(PCUserPrefsKeys.AutoSaveFrequencyKey, minutes);

        private void Update()
        {
            if (!GameManager.IsGameReadyToPlay() || !AreAutoSavesEnabled())
            {
                return;
            }
            var state = GetState();
            if (!IsAutoSaveUpdateLocked)
            {
                SecondsSinceAutoSave += Time.unscaledDeltaTime;
                if (SecondsSinceAutoSave >= GetFrequency() * 60f)
                {
                    state.QueuedAutoSave = true;
                }
            }
            if (state.QueuedAutoSave && GameManager.CanSave())
            {
                state.QueuedAutoSave = false;
                SecondsSinceAutoSave = 0f;
                LastSaveIsAutoSave = true;
                GameManager.Save(AutoSaveId);
            }
        }

        private void OnStoryChapterChanged(PCStoryChapterInstance chapter)
        {
            if (AreAutoSavesEnabled())
            {
                GetState().QueuedAutoSave = true;
            }
        }

        private static bool AreAutoSavesEnabled() =>
            !VMUserPrefsManager.HasKey(PCUserPrefsKeys.GameplayEnabledAutoSaves) || VMUserPrefsManager.GetValue(PCUserPrefsKeys.GameplayEnabledAutoSaves);

        private int GetFrequency() => VMUserPrefsManager.HasKey(PCUserPrefsKeys.AutoSaveFrequencyKey)
            ? VMUserPrefsManager.GetValue(PCUserPrefsKeys.AutoSaveFrequencyKey)
            : Defaults.Data.AutoSaveFrequency;
    }
}
