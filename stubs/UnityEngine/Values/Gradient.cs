// Stand-in for UnityEngine.Gradient (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Colour and alpha keys over 0..1; a new gradient is opaque white throughout, as in Unity.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>A copy of the colour keys.</summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])ColorKeys.Clone();
            set => ColorKeys = (GradientColorKey[])value.Clone();
        }

        /// <summary>A copy of the alpha keys.</summary>
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])AlphaKeys.Clone();
            set => AlphaKeys = (GradientAlphaKey[])value.Clone();
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }
}
