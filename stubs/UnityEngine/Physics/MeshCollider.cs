// Stand-in for UnityEngine.MeshCollider (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// The shape of a mesh, which the stand-in's physics takes as the mesh's box.
    /// </summary>
    public class MeshCollider : Collider
    {
        [SerializeField]
        private Mesh SharedMesh;

        public Mesh sharedMesh
        {
            get => SharedMesh;
            set => SharedMesh = value;
        }

        protected override Bounds LocalBounds => SharedMesh != null ? SharedMesh.bounds : default;
    }
}
