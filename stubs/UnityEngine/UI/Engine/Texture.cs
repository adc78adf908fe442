// Stand-in for UnityEngine.Texture (Unity engine), written for this project's stand-in engine. The
// stand-in draws nothing: a texture is its name and size.
namespace UnityEngine
{
    /// <summary>
    /// An image asset of a given size.
    /// </summary>
    public class Texture : Object
    {
        [SerializeField]
        protected int Width;

        [SerializeField]
        protected int Height;

        public int width => Width;

        public int height => Height;
    }
}
