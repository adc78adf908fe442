// Stand-in for UnityEngine.Time (Unity engine): the frame clock the engine loop advances.
namespace UnityEngine
{
    /// <summary>
    /// Scaled and unscaled time of the current frame.
    /// </summary>
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>
        /// Equals deltaTime in this stub, and fixedTime equals time, while Unity smooths this value
        /// over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float timeSinceLevelLoad => time;

        public static float realtimeSinceStartup => unscaledTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedTime => time;

        public static int frameCount { get; private set; }

        internal static void Advance(float unscaledDelta)
        {
            unscaledDeltaTime = unscaledDelta;
            deltaTime = unscaledDelta * timeScale;
            unscaledTime += unscaledDelta;
            time += deltaTime;
        }

        internal static void EndFrame() => frameCount++;

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
        }
    }
}
