// Part of the stand-in Unity engine, written for this project: the world box of a local box, which
// renderers and colliders give as their bounds.
namespace UnityEngine
{
    internal static class WorldBounds
    {
        /// <summary>
        /// The axis-aligned world box around a box in the transform's space.
        /// </summary>
        internal static Bounds Of(Transform transform, Bounds local)
        {
            var matrix = transform.localToWorldMatrix;
            var world = new Bounds(matrix.MultiplyPoint3x4(local.center), Vector3.zero);
            var extents = local.extents;
            for (int corner = 0; corner < 8; corner++)
            {
                var offset = new Vector3((corner & 1) == 0 ? -extents.x : extents.x, (corner & 2) == 0 ? -extents.y : extents.y,
                    (corner & 4) == 0 ? -extents.z : extents.z);
                world.Encapsulate(matrix.MultiplyPoint3x4(local.center + offset));
            }
            return world;
        }
    }
}
