// Stand-in for UnityEngine.Screen, UnityEngine.Input and UnityEngine.Cursor (Unity engine): the
// state the host sets for the current frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The size and mode of the game's window, and the sizes the display offers.
    /// </summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi => 96f;

        /// <summary>
        /// The sizes the display offers, smallest first.
        /// </summary>
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 }
        };

        /// <summary>
        /// The display's own size, its largest.
        /// </summary>
        public static Resolution currentResolution => resolutions[resolutions.Length - 1];

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    /// <summary>
    /// Mouse and keys as the host sets them for the current frame.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool anyKey => Held.Count > 0;

        public static bool anyKeyDown => Pressed.Count > 0;

        public static bool GetKey(KeyCode key) => Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);

        public static bool GetMouseButton(int button) => Held.Contains(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => Pressed.Contains(KeyCode.Mouse0 + button);

        /// <summary>
        /// Presses a key for the next frame; <see cref="ReleaseAll"/> lets it go after that frame.
        /// </summary>
        public static void Press(KeyCode key)
        {
            Held.Add(key);
            Pressed.Add(key);
        }

        /// <summary>
        /// Keeps the keys down after this frame, held and no longer pressed.
        /// </summary>
        public static void Hold() => Pressed.Clear();

        public static void ReleaseAll()
        {
            Held.Clear();
            Pressed.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        A = 97,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        JoystickButton0 = 330
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }
}
