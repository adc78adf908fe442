// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine), written for this project's stand-in
// engine.
namespace UnityEngine
{
    /// <summary>
    /// Draws a mesh bent by a skeleton; the stand-in has no bones, so the mesh keeps its rest pose.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField]
        private Mesh SharedMesh;

        public Mesh sharedMesh
        {
            get => SharedMesh;
            set => SharedMesh = value;
        }

        protected override Bounds LocalBounds => SharedMesh != null ? SharedMesh.bounds : default;

        /// <summary>
        /// Writes the current pose into the mesh: with no bones that is the rest pose, scaled by the
        /// object's scale when asked.
        /// </summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            var rest = SharedMesh != null ? SharedMesh.bounds : default;
            mesh.bounds = useScale ? new Bounds(Vector3.Scale(rest.center, transform.lossyScale), Vector3.Scale(rest.size, transform.lossyScale)) : rest;
        }
    }
}
