// Stand-in for UnityEngine.RenderTexture and UnityEngine.RenderTextureSubElement (Unity engine),
// written for this project's stand-in engine.
namespace UnityEngine
{
    public enum RenderTextureSubElement
    {
        Default = 3
    }

    /// <summary>
    /// A texture a camera draws into; its size can change while it isn't created.
    /// </summary>
    public class RenderTexture : Texture
    {
        [System.NonSerialized]
        private bool Created;

        public new int width
        {
            get => Width;
            set => Width = value;
        }

        public new int height
        {
            get => Height;
            set => Height = value;
        }

        public bool IsCreated() => Created;

        public bool Create() => Created = true;

        public void Release() => Created = false;
    }
}
