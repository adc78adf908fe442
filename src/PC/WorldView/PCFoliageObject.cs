using System.Collections.Generic;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Foliage whose levels of detail follow the foliage draw distance rather than the objects one.
    /// The objects draw distance scales every LOD group's distances (the engine's LOD bias), so the
    /// group's size is scaled by foliage / objects to end at the foliage distance.
    /// </summary>
    [RequireComponent(typeof(LODGroup))]
    public class PCFoliageObject : MonoBehaviour
    {
        private static readonly HashSet<PCFoliageObject> ActiveObjects = new HashSet<PCFoliageObject>();
        private static float SizeFactor = 1f;

        private LODGroup LodGroup;
        private float OriginalSize;

        /// <summary>
        /// Applies new draw distances (as multipliers, 1 for the usual one) to all foliage, that
        /// shown now and that shown later.
        /// </summary>
        public static void OnFoliageLODBiasChanged(float objectsDrawDistance, float foliageDrawDistance)
        {
            SizeFactor = objectsDrawDistance > 0f ? foliageDrawDistance / objectsDrawDistance : foliageDrawDistance;
            foreach (var foliage in ActiveObjects)
            {
                foliage.ApplySizeFactor();
            }
        }

        private void Awake()
        {
            LodGroup = GetComponent<LODGroup>();
            OriginalSize = LodGroup.size;
        }

        private void OnEnable()
        {
            ActiveObjects.Add(this);
            ApplySizeFactor();
        }

        private void OnDisable()
        {
            ActiveObjects.Remove(this);
        }

        private void ApplySizeFactor()
        {
            LodGroup.size = OriginalSize * SizeFactor;
        }
    }
}
