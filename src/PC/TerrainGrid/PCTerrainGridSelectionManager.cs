using System.Linq;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// Keeps the grid coordinates of the last selected or placed object, and gives objects in the
    /// world what the selection raycasts need (colliders, a rigid body).
    /// </summary>
    public class PCTerrainGridSelectionManager
    {
        private PCWorldObjectGridCoords LastCoords;

        public void NotifyCoordinatesSelected(PCWorldObjectGridCoords coords) => LastCoords = coords;

        public PCWorldObjectGridCoords LastSelectedGridCoords() => LastCoords;

        /// <summary>
        /// Whether the renderer draws only see-through materials, which selection ignores.
        /// </summary>
        public static bool IsTransparentMeshRenderer(MeshRenderer renderer)
        {
            var materials = renderer ? renderer.sharedMaterials : null;
            return materials != null && materials.Length > 0
                   && materials.All(m => m && m.name.IndexOf("Transparent", System.StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Gives an opaque renderer without a collider a mesh collider of its mesh; returns it,
        /// or null when none was added.
        /// </summary>
        public static MeshCollider TryCreateMeshColliderForRenderer(MeshRenderer renderer)
        {
            if (!renderer || IsTransparentMeshRenderer(renderer) || renderer.GetComponent<Collider>())
            {
                return null;
            }
            var filter = renderer.GetComponent<MeshFilter>();
            if (!filter || !filter.sharedMesh)
            {
                return null;
            }
            var collider = renderer.gameObject.AddComponent<MeshCollider>();
            collider.sharedMesh = filter.sharedMesh;
            return collider;
        }

        /// <summary>
        /// Gives the object a rigid body, so its colliders move with it; returns it.
        /// </summary>
        public static Rigidbody TryCreateRigidBodyForObject(GameObject target)
        {
            if (!target)
            {
                return null;
            }
            var body = target.GetComponent<Rigidbody>();
            return body ? body : target.AddComponent<Rigidbody>();
        }
    }
}
