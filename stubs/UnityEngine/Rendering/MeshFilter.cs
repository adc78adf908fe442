// Stand-in for UnityEngine.MeshFilter (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Holds the mesh that the MeshRenderer beside it draws.
    /// </summary>
    public class MeshFilter : Component
    {
        [SerializeField]
        private Mesh SharedMesh;

        public Mesh sharedMesh
        {
            get => SharedMesh;
            set => SharedMesh = value;
        }
    }
}
