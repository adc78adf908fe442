using System;
using UnityEngine;

namespace PC.Buildings
{
    /// <summary>
    /// A kind of point of interest, read from data/: whether a quest leads to it.
    /// </summary>
    public class PCPointOfInterestAsset : ScriptableObject
    {
        [Serializable]
        public class PointOfInterestData
        {
            public string ID;
            public bool QuestPoI;
        }

        public PointOfInterestData Data = new PointOfInterestData();
    }
}
