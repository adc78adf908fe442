using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// The island's water, read from data/: the height of its surface over shallow water, the
    /// height under which water is deep, and the material of the sea.
    /// </summary>
    public class PCWaterManager : ScriptableObject
    {
        public float ShallowWaterLevel;
        public float DeepWaterLevel = -1f;
        public Material DefaultWaterMaterial;
    }
}
