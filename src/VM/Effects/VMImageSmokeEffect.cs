using UnityEngine;

namespace VM.Effects
{
    /// <summary>
    /// A smoke animation over a UI image. It plays while its object is active, pauses when the
    /// object is switched off, and keeps the time it has played.
    /// </summary>
    public class VMImageSmokeEffect : MonoBehaviour
    {
        public float PlayTime { get; private set; }
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Plays from the start.
        /// </summary>
        public void Restart()
        {
            PlayTime = 0f;
            IsPlaying = true;
        }

        /// <summary>
        /// Plays on from where it stopped.
        /// </summary>
        public void Unpause()
        {
            IsPlaying = true;
        }

        private void OnDisable()
        {
            IsPlaying = false;
        }

        private void Update()
        {
            if (IsPlaying)
            {
                PlayTime += Time.unscaledDeltaTime;
            }
        }
    }
}
