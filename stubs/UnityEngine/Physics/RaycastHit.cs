// Stand-in for UnityEngine.RaycastHit (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Where a ray met a collider.
    /// </summary>
    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider { get; }

        public Vector3 point { get; }

        /// <summary>
        /// The outward direction of the face the ray met.
        /// </summary>
        public Vector3 normal { get; }

        public float distance { get; }

        public Transform transform => collider != null ? collider.transform : null;
    }
}
