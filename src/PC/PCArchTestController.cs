using UnityEngine;

namespace PC
{
    /// <summary>
    /// A testing aid that a test scene may hold: while it is there, a watchman can be placed from
    /// the toolbar and placement may skip the material needs or the construction time.
    /// </summary>
    public class PCArchTestController : MonoBehaviour
    {
        public static PCArchTestController Instance { get; private set; }

        public GameObject WatchmanPrefab;
        public bool InstantBuilding;
        public bool IgnoreMaterialsNeed;

        /// <summary>
        /// The watchman chosen to be placed; null when none is.
        /// </summary>
        public IBuildableArchetype ChoosedWatchmanToSpawn { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void ChooseWatchmanToSpawn(IBuildableArchetype watchman)
        {
            ChoosedWatchmanToSpawn = watchman;
        }
    }
}
