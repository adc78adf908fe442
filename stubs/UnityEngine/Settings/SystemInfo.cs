// Stand-in for UnityEngine.SystemInfo (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The machine the game runs on, in megabytes.
    /// </summary>
    public static class SystemInfo
    {
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        /// <summary>
        /// The stand-in draws on no graphics card, so it has no video memory.
        /// </summary>
        public static int graphicsMemorySize => 0;
    }
}
