using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// The sun of the island: the world view turns it with the day; the video settings set its
    /// shadows.
    /// </summary>
    public class PCSunLight : MonoBehaviour
    {
        public bool ShadowsEnabled { get; private set; } = true;
        public bool UseShadowsResolutionOverride { get; private set; }

        /// <summary>
        /// The shadow resolution level chosen in the settings (0 the lowest).
        /// </summary>
        public int ShadowsResolution { get; private set; }

        public void EnableShadows(bool enabled) => ShadowsEnabled = enabled;

        public void SetShadowsResolutionOverride(bool useOverride) => UseShadowsResolutionOverride = useOverride;

        public void SetShadowsResolution(int level) => ShadowsResolution = Mathf.Max(0, level);
    }
}
