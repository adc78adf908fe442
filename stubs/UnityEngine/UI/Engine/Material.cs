// Stand-in for UnityEngine.Material (Unity engine), written for this project's stand-in engine. The stand-in draws nothing: a material holds the values the
// game sets and gives them back.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The colours, numbers, vectors, textures and keywords a shader would draw with, by property.
    /// </summary>
    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        [SerializeField]
        private Dictionary<int, object> Properties = new Dictionary<int, object>();

        [SerializeField]
        private Dictionary<int, Vector2> TextureOffsets = new Dictionary<int, Vector2>();

        [SerializeField]
        private Dictionary<int, Vector2> TextureScales = new Dictionary<int, Vector2>();

        [SerializeField]
        private List<string> Keywords = new List<string>();

        /// <summary>
        /// A material for the shader; the stand-in keeps no shader, only the values set.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public Material(Material source)
        {
            name = source.name;
            Properties = new Dictionary<int, object>(source.Properties);
            TextureOffsets = new Dictionary<int, Vector2>(source.TextureOffsets);
            TextureScales = new Dictionary<int, Vector2>(source.TextureScales);
            Keywords = new List<string>(source.Keywords);
        }

        /// <summary>
        /// The main colour (_Color); white until set.
        /// </summary>
        public Color color
        {
            get => GetColor(ColorId);
            set => SetColor(ColorId, value);
        }

        public void SetColor(int nameID, Color value) => Properties[nameID] = value;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public Color GetColor(int nameID) => Properties.TryGetValue(nameID, out var value) && value is Color c ? c : Color.white;

        public void SetFloat(int nameID, float value) => Properties[nameID] = value;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public float GetFloat(int nameID) => Properties.TryGetValue(nameID, out var value) && value is float f ? f : 0f;

        /// <summary>
        /// A number property as an integer, as Unity reads it (numbers are kept as floats).
        /// </summary>
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetVector(int nameID, Vector4 value) => Properties[nameID] = value;

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);

        public Vector4 GetVector(string name) => Properties.TryGetValue(Shader.PropertyToID(name), out var value) && value is Vector4 v ? v : default;

        public void SetTexture(int nameID, Texture value) => Properties[nameID] = value;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        /// <summary>
        /// Binds one part of a render texture; the stand-in keeps the texture.
        /// </summary>
        public void SetTexture(int nameID, RenderTexture value, RenderTextureSubElement element) => SetTexture(nameID, value);

        public void SetTextureOffset(int nameID, Vector2 value) => TextureOffsets[nameID] = value;

        public void SetTextureScale(int nameID, Vector2 value) => TextureScales[nameID] = value;

        public void EnableKeyword(string keyword)
        {
            if (!Keywords.Contains(keyword))
            {
                Keywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword) => Keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);
    }
}
