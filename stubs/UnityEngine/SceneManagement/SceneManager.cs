// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine), written for this project's
// stand-in engine, which has no scene files: the host builds the scene a load asks for.
using System;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Loads scenes by name through <see cref="Loader"/>.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>
        /// Stand-in only: builds the scene of the given name in place of the open one; the host sets it.
        /// </summary>
        public static Action<string> Loader { get; set; }

        public static void LoadScene(string sceneName)
        {
            if (Loader == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded: nothing builds scenes.");
                return;
            }
            Loader(sceneName);
        }
    }
}
