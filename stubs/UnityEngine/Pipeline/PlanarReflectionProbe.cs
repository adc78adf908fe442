// Stand-in for UnityEngine.Rendering.HighDefinition.PlanarReflectionProbe and its settings (Unity's
// high definition render pipeline), written for this project's stand-in engine. The stand-in
// reflects nothing: a probe holds its settings.
using System;

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// Renders the scene mirrored in a plane, such as water.
    /// </summary>
    public class PlanarReflectionProbe : Behaviour
    {
        [SerializeField]
        private ProbeSettings Settings = new ProbeSettings
        {
            resolutionScalable = new PlanarReflectionAtlasResolutionScalableSettingValue { @override = PlanarReflectionAtlasResolution.Resolution512 }
        };

        /// <summary>
        /// The probe's own settings, to change in place.
        /// </summary>
        public ref ProbeSettings settingsRaw => ref Settings;
    }

    [Serializable]
    public struct ProbeSettings
    {
        /// <summary>
        /// The size of the reflection: the quality level's, or the override where it is used.
        /// </summary>
        public PlanarReflectionAtlasResolutionScalableSettingValue resolutionScalable;
    }

    [Serializable]
    public class PlanarReflectionAtlasResolutionScalableSettingValue
    {
        public bool useOverride;
        public PlanarReflectionAtlasResolution @override;
    }

    public enum PlanarReflectionAtlasResolution
    {
        Resolution256 = 256,
        Resolution512 = 512,
        Resolution1024 = 1024
    }
}
