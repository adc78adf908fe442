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
        /// The same seed always selects the same entry, so a resident keeps the same look.
        /// </summary>
        public void ActivateRandomPrefabWithSeed(int seed)
        {
            if (PrefabsList.IsNullOrEmpty())
            {
                return;
            }

            Random rnd = new Random(seed);
            PrefabsList[rnd.Next(PrefabsList.Count)].gameObject.SetActive(true);
        }

        private void DeactivateAllPrefabs()
        {
            PrefabsList.ForEach(p => p.gameObject.SetActive(false));
        }
    }
}
