using UnityEngine;

namespace PC.Utils
{
    /// <summary>
    /// Takes pictures of the rendered screen.
    /// </summary>
    public static class PCScreenshotManager
    {
        /// <summary>
        /// A new texture of the given size holding the screen's pixels from its lower left corner;
        /// read after rendering (at the end of the frame) for a complete picture.
        /// </summary>
        public static Texture2D CaptureScreenshot(int width, int height)
        {
            var screenshot = new Texture2D(width, height, TextureFormat.ARGB32, false);
            screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            screenshot.Apply();
            return screenshot;
        }
    }
}
