using UnityEngine;

namespace PC.Extensions
{
    /// <summary>
    /// Rich-text markup of strings for TextMeshPro labels.
    /// </summary>
    public static class PCStringExtensions
    {
        /// <summary>
        /// The text wrapped in a colour tag, e.g. "&lt;color=#FF0000&gt;text&lt;/color&gt;".
        /// </summary>
        public static string AddColor(this string text, Color color)
        {
            return $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{text}</color>";
        }
    }
}
