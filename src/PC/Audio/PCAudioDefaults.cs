using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace PC.Audio
{
    /// <summary>
    /// The audio tuning: fades and audibility of the buildings' ambients, the player's volumes and
    /// the FMOD snapshots the game switches between.
    /// </summary>
    [CreateAssetMenu(fileName = "PCAudioDefaults", menuName = "PC/Audio/AudioDefaults")]
    public class PCAudioDefaults : ScriptableObject
    {
        /// <summary>
        /// An FMOD snapshot named as the game asks for it ("Pause", ...).
        /// </summary>
        [Serializable]
        public class SnapshotData
        {
            public string Name;
            public EventReference Snapshot;
        }

        public float AudibilityFadeDuration = 1f;

        /// <summary>
        /// How far out of the viewport (in viewport units) a structure still counts as visible.
        /// </summary>
        public float AudibilityTolerance = 0.1f;

        public float FocusedAmbientFadeIn = 0.5f;
        public float FocusedAmbientFadeOut = 0.5f;

        /// <summary>
        /// Raised with the name of each new day phase.
        /// </summary>
        public PCCoreEventStringParameter CoreEventNewPhase;

        public List<PCAudioMixerGroupData> MixerGroups = new List<PCAudioMixerGroupData>();
        public List<SnapshotData> Snapshots = new List<SnapshotData>();
    }
}
