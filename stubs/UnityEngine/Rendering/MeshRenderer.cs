// Stand-in for UnityEngine.MeshRenderer (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Draws the mesh of the MeshFilter beside it.
    /// </summary>
    public class MeshRenderer : Renderer
    {
        protected override Bounds LocalBounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? mesh.bounds : default;
            }
        }
    }
}
