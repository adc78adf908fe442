// Stand-in for UnityEngine.SpriteRenderer (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Shows a sprite in the world, tinted by a colour.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        [SerializeField]
        private Sprite Sprite;

        [SerializeField]
        private Color Color = Color.white;

        public Sprite sprite
        {
            get => Sprite;
            set => Sprite = value;
        }

        public Color color
        {
            get => Color;
            set => Color = value;
        }
    }
}
