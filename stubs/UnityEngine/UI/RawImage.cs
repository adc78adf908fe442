// Stand-in for UnityEngine.UI.RawImage (Unity engine), written for this project's stand-in engine.
namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a texture.
    /// </summary>
    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture Texture;

        public Texture texture
        {
            get => Texture;
            set => Texture = value;
        }
    }
}
