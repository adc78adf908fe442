// Stand-in for UnityEngine.Mesh (Unity engine), written for this project's stand-in engine. The
// stand-in keeps no vertices: a mesh is its name and the box around it.
namespace UnityEngine
{
    /// <summary>
    /// A shape to draw, known by the box around it in its own space.
    /// </summary>
    public sealed class Mesh : Object
    {
        [SerializeField]
        private Bounds Bounds;

        public Bounds bounds
        {
            get => Bounds;
            set => Bounds = value;
        }
    }
}
