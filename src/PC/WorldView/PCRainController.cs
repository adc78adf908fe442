using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// The rain over the island; the weather quality setting chooses how much of it is drawn.
    /// </summary>
    public class PCRainController : MonoBehaviour
    {
        /// <summary>
        /// The drops drawn at the highest quality.
        /// </summary>
        public int MaxParticles = 4000;

        /// <summary>
        /// The part of the drops drawn, from 0 (none) to 1 (all).
        /// </summary>
        public float RainQuality { get; private set; } = 1f;

        public int ParticlesCount => Mathf.RoundToInt(MaxParticles * RainQuality);

        public void SetRainQuality(float quality) => RainQuality = Mathf.Clamp01(quality);
    }
}
