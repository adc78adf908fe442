// Stand-in for UnityEngine.GUI and UnityEngine.GUILayout (Unity engine's immediate-mode GUI), written
// for this project's stand-in engine. The stand-in has no OnGUI pass: nothing is laid out, drawn or
// clicked.
namespace UnityEngine
{
    public class GUI
    {
        /// <summary>
        /// Draws a text label in the rectangle; there is nothing to draw on.
        /// </summary>
        public static void Label(Rect position, string text)
        {
        }
    }

    public class GUILayout
    {
        /// <summary>
        /// Lays out a text label below the previous one; there is nothing to draw on.
        /// </summary>
        public static void Label(string text)
        {
        }

        /// <summary>
        /// Whether the button was clicked this pass: no pointer reaches it, so never.
        /// </summary>
        public static bool Button(string text) => false;
    }
}
