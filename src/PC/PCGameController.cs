using UnityEngine;
using Zenject;

namespace PC
{
    /// <summary>
    /// The scene's hold on the game: the game manager, and the flags that say whether a game runs
    /// or is being reloaded or quit.
    /// </summary>
    public class PCGameController : MonoBehaviour
    {
        public static PCGameController Instance { get; private set; }

        public static bool isDuringGame;
        public static bool gameReloadingOrQuitting;
        public static bool wasApplicationQuit;

        public static bool isDuringGameAndIsNotReloadingOrQuitting => isDuringGame && !gameReloadingOrQuitting;

        [Inject] private IGameManager GameManager;

        /// <summary>
        /// Whether an object's OnDestroy may touch the game: not while the game is torn down.
        /// </summary>
        public static bool CanExecuteOnDestroyMethod(Object caller) => caller && !gameReloadingOrQuitting && !wasApplicationQuit;

        public IGameManager GetGameManager() => GameManager;

        private void Awake()
        {
            Instance = this;
        }

        private void OnApplicationQuit()
        {
            wasApplicationQuit = true;
            gameReloadingOrQuitting = true;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
