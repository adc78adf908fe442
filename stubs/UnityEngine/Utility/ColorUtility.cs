// Stand-in for UnityEngine.ColorUtility (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>
        /// The colour as six hexadecimal digits, red, green and blue, e.g. "FF8000".
        /// </summary>
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 bytes = color;
            return $"{bytes.r:X2}{bytes.g:X2}{bytes.b:X2}";
        }
    }
}
