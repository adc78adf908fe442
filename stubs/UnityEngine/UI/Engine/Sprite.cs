// Stand-in for UnityEngine.Sprite (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// A rectangle of a texture shown by an image.
    /// </summary>
    public sealed class Sprite : Object
    {
        [SerializeField]
        private Texture2D Texture;

        [SerializeField]
        private Rect Rect;

        public Texture2D texture => Texture;

        /// <summary>
        /// The sprite's rectangle in its texture, in pixels.
        /// </summary>
        public Rect rect => Rect;

        /// <summary>
        /// Where the sprite lies in its texture; the stand-in doesn't pack sprites into atlases, so
        /// it is <see cref="rect"/>.
        /// </summary>
        public Rect textureRect => Rect;

        /// <summary>
        /// A sprite of a rectangle of the texture. The pivot only places the sprite when drawn, so
        /// the stand-in doesn't keep it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { Texture = texture, Rect = rect, name = texture != null ? texture.name : string.Empty };
    }
}
