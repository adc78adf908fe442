// Stand-in for UnityEngine.AudioSource (Unity engine), written for this project's stand-in engine.
// The stand-in makes no sound: a source holds its clip and settings and knows what it is playing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Plays a clip at its object's place. A clip that doesn't loop ends after its length in real
    /// time; a paused clip keeps its place.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip Clip;

        [SerializeField]
        private float Volume = 1f;

        [SerializeField]
        private bool Loop;

        [SerializeField]
        private float SpatialBlend;

        [SerializeField]
        private float MaxDistance = 500f;

        [NonSerialized]
        private bool Playing;

        [NonSerialized]
        private bool Paused;

        [NonSerialized]
        private float Position;

        [NonSerialized]
        private float PlayStarted;

        [NonSerialized]
        private float OneShotEnds = float.NegativeInfinity;

        /// <summary>
        /// The clip played; changing it stops the one playing.
        /// </summary>
        public AudioClip clip
        {
            get => Clip;
            set
            {
                if (Clip != value)
                {
                    Playing = Paused = false;
                }
                Clip = value;
            }
        }

        /// <summary>
        /// The loudness, 0..1.
        /// </summary>
        public float volume
        {
            get => Volume;
            set => Volume = Mathf.Clamp01(value);
        }

        public bool loop
        {
            get => Loop;
            set => Loop = value;
        }

        /// <summary>
        /// 0 plays the sound flat, 1 from the object's place in the world.
        /// </summary>
        public float spatialBlend
        {
            get => SpatialBlend;
            set => SpatialBlend = Mathf.Clamp01(value);
        }

        /// <summary>
        /// The distance beyond which the sound is no longer heard fading.
        /// </summary>
        public float maxDistance
        {
            get => MaxDistance;
            set => MaxDistance = value;
        }

        /// <summary>
        /// Whether the clip, or a one-shot, is sounding now.
        /// </summary>
        public bool isPlaying => Time.unscaledTime < OneShotEnds || ClipSounding;

        private bool ClipSounding => Playing && Clip != null && (Loop || PlayedTime() < Clip.length);

        /// <summary>
        /// Plays the clip from the start, or on from where it was paused; a source that is off or
        /// on an inactive object plays nothing, as in Unity.
        /// </summary>
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            Position = Paused ? Position : 0f;
            PlayStarted = Time.unscaledTime;
            Playing = true;
            Paused = false;
        }

        public void Stop()
        {
            Playing = Paused = false;
            OneShotEnds = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (ClipSounding)
            {
                Position = PlayedTime();
                Playing = false;
                Paused = true;
            }
        }

        /// <summary>
        /// Plays a clip over whatever plays, without changing the source's clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (isActiveAndEnabled && clip != null)
            {
                OneShotEnds = Mathf.Max(OneShotEnds, Time.unscaledTime + clip.length);
            }
        }

        private float PlayedTime() => Position + Time.unscaledTime - PlayStarted;
    }
}
