// Stand-in for UnityEngine.TextMesh (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Text shown in the world: its string, colour and font size (0 is the font's own size).
    /// </summary>
    public class TextMesh : Component
    {
        [SerializeField]
        private string Text = string.Empty;

        [SerializeField]
        private Color Color = Color.white;

        [SerializeField]
        private int FontSize;

        public string text
        {
            get => Text;
            set => Text = value;
        }

        public Color color
        {
            get => Color;
            set => Color = value;
        }

        public int fontSize
        {
            get => FontSize;
            set => FontSize = value;
        }
    }
}
