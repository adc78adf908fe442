using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// The game window's resolution and window mode: what the display offers, what is in use, and
    /// the player's choice kept in the user preferences and applied again at start.
    /// </summary>
    public static class PCVideoManager
    {
        /// <summary>
        /// The window modes a desktop player can choose from, in the order they are offered.
        /// </summary>
        private static readonly List<FullScreenMode> WindowModesPC = new List<FullScreenMode>
        {
            FullScreenMode.FullScreenWindow,
            FullScreenMode.ExclusiveFullScreen,
            FullScreenMode.Windowed
        };

        private const FullScreenMode DefaultWindowMode = FullScreenMode.FullScreenWindow;

        /// <summary>
        /// Raised after the window mode has changed; the resolutions offered may differ with it.
        /// </summary>
        public static event Action WindowModeChanged;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void ApplySavedSettings()
        {
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoWindowMode))
            {
                SetWindowMode((FullScreenMode)VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoWindowMode));
            }
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoResolutionWidth) && VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoResolutionHeight))
            {
                TrySetResolution(new Resolution
                {
                    width = VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoResolutionWidth),
                    height = VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoResolutionHeight)
                });
            }
        }

        public static Resolution GetCurrentResolution() => new Resolution { width = Screen.width, height = Screen.height };

        public static FullScreenMode GetCurrentWindowMode() => Screen.fullScreenMode;

        /// <summary>
        /// The sizes the display offers, each once, smallest first.
        /// </summary>
        public static List<Resolution> GetSupportedResolutions()
        {
            return Screen.resolutions
                .Select(r => new Resolution { width = r.width, height = r.height })
                .Distinct()
                .OrderBy(r => r.width)
                .ThenBy(r => r.height)
                .ToList();
        }

        public static List<FullScreenMode> GetWindowModesPC() => new List<FullScreenMode>(WindowModesPC);

        /// <summary>
        /// Resizes the window in its current mode, if the display offers the size.
        /// </summary>
        public static bool TrySetResolution(Resolution resolution)
        {
            if (!GetSupportedResolutions().Contains(new Resolution { width = resolution.width, height = resolution.height }))
            {
                return false;
            }
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreenMode);
            return true;
        }

        public static void SaveResolutionToUserPrefs(Resolution resolution)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoResolutionWidth, resolution.width);
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoResolutionHeight, resolution.height);
        }

        public static void SetWindowMode(FullScreenMode mode)
        {
            if (Screen.fullScreenMode == mode)
            {
                return;
            }
            Screen.SetResolution(Screen.width, Screen.height, mode);
            WindowModeChanged?.Invoke();
        }

        public static void SaveWindowModeToUserPrefs(FullScreenMode mode)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoWindowMode, (int)mode);
        }

        /// <summary>
        /// Back to the default window mode at the display's own size, saved as the player's choice.
        /// </summary>
        public static void RestoreDefaults()
        {
            SetWindowMode(DefaultWindowMode);
            SaveWindowModeToUserPrefs(DefaultWindowMode);
            var nativeResolution = Screen.currentResolution;
            TrySetResolution(nativeResolution);
            SaveResolutionToUserPrefs(nativeResolution);
        }
    }
}
