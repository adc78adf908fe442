using FMODUnity;
using UnityEngine;
using VM;

namespace PC.Audio
{
    /// <summary>
    /// A volume the player sets in the audio settings: one FMOD bus, its volume and where the
    /// player's choice is kept.
    /// </summary>
    [CreateAssetMenu(fileName = "PCAudioMixerGroupData", menuName = "PC/Audio/MixerGroupData")]
    public class PCAudioMixerGroupData : VMSerializableScriptableObject
    {
        public string BusPath;
        [Range(0f, 1f)] public float DefaultVolume = 1f;

        public float Volume { get; private set; } = 1f;

        private UserPrefsKeys<float> VolumeKey => new UserPrefsKeys<float>("AudioVolume_" + name, DefaultVolume);

        public void SetVolume(float volume)
        {
            Volume = Mathf.Clamp01(volume);
            RuntimeManager.GetBus(BusPath).setVolume(Volume);
        }

        /// <summary>
        /// Keeps the current volume in the player's preferences.
        /// </summary>
        public void SaveVolume() => VMUserPrefsManager.SetValue(VolumeKey, Volume);

        /// <summary>
        /// Sets the volume kept in the player's preferences, else the default.
        /// </summary>
        public void LoadVolume() => SetVolume(VMUserPrefsManager.GetValue(VolumeKey));
    }
}
