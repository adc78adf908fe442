// Stand-in for UnityEngine.Texture2D and UnityEngine.TextureFormat (Unity engine), written for this
// project's stand-in engine.
namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }

    /// <summary>
    /// A texture made in memory or loaded as an asset.
    /// </summary>
    public class Texture2D : Texture
    {
        /// <summary>
        /// A texture asset as it is read from its data, sized there.
        /// </summary>
        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        /// <summary>
        /// Copies screen pixels into the texture; the stand-in screen has none, so it stays blank.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// Uploads the pixels to the graphics card; there is none in the stand-in.
        /// </summary>
        public void Apply()
        {
        }
    }
}
