// Stand-in for UnityEngine.QualitySettings (Unity engine), written for this project's stand-in
// engine. The stand-in renders nothing: the settings hold the values the game chooses.
namespace UnityEngine
{
    public static class QualitySettings
    {
        /// <summary>
        /// How many halvings of texture size are skipped: 0 is full size, 1 half.
        /// </summary>
        public static int masterTextureLimit { get; set; }

        /// <summary>
        /// Frames are shown every this many screen refreshes; 0 doesn't wait for them.
        /// </summary>
        public static int vSyncCount { get; set; } = 1;

        /// <summary>
        /// Scales the distances at which every LOD group changes level: above 1 objects keep their
        /// detail farther away.
        /// </summary>
        public static float lodBias { get; set; } = 1f;
    }
}
