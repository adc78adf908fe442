// Stand-in for UnityEngine.Resolution and UnityEngine.FullScreenMode (Unity engine), written for this
// project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// A screen size in pixels; two are equal when their sizes are.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }
}
