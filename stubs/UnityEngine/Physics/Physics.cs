// Stand-in for UnityEngine.Physics (Unity engine), written for this project's stand-in engine: rays
// against the world boxes of the scene's colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Casts rays at the enabled colliders of active objects on the layers asked for. A collider is
    /// taken as its world box (<see cref="Collider.bounds"/>); a ray that starts inside a box does
    /// not hit it, as in Unity.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;

        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Hits(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Hits(new Ray(origin, direction), maxDistance, layerMask).ToArray();

        /// <summary>
        /// Fills the array with the nearest hits and gives how many it holds.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Hits(ray, maxDistance, layerMask);
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        /// <summary>
        /// The hits along the ray within the distance, nearest first.
        /// </summary>
        private static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            Collider.All.RemoveAll(c => c.IsDestroyed);
            var hits = new List<RaycastHit>();
            foreach (var collider in Collider.All)
            {
                if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0 && collider.gameObject.activeInHierarchy
                    && Enter(collider.bounds, ray, out float distance, out var normal) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit(collider, ray.GetPoint(distance), normal, distance));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>
        /// Where a ray from outside enters the box, and the face it comes through.
        /// </summary>
        private static bool Enter(Bounds box, Ray ray, out float distance, out Vector3 normal)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 low = box.min, high = box.max, origin = ray.origin, direction = ray.direction;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(direction[axis]) < 1e-9f)
                {
                    if (origin[axis] < low[axis] || origin[axis] > high[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float near = ((direction[axis] > 0f ? low[axis] : high[axis]) - origin[axis]) / direction[axis];
                float far = ((direction[axis] > 0f ? high[axis] : low[axis]) - origin[axis]) / direction[axis];
                if (near > enter)
                {
                    enter = near;
                    normal = Vector3.zero;
                    normal[axis] = direction[axis] > 0f ? -1f : 1f;
                }
                exit = Mathf.Min(exit, far);
            }
            distance = enter;
            return enter >= 0f && enter <= exit;
        }
    }
}
