using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace PC.TerrainGrid
{
    public class AStarCapsulePrefabRandomizer : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> PrefabsList = new List<GameObject>();

        /// <summary>
        /// The same seed always selects the same entry, so a resident keeps the same look. Draws
        /// come from indices 1 to Count - 1.
        /// </summary>
        public void ActivateRandomPrefabWithSeed(int seed)
        {
            if (PrefabsList.IsNullOrEmpty())
            {
                return;
            }

            Random rnd = new Random(seed);
            PrefabsList[rnd.Next(1, PrefabsList.Count)].gameObject.SetActive(true);
        }

        private void DeactivateAllPrefabs()
        {
            PrefabsList.ForEach(p => p.gameObject.SetActive(false));
        }
    }
}
