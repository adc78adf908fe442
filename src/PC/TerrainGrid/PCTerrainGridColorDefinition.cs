using System;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// A colour of the grid overlay and of the highlighted meshes: its index in the grid's colour
    /// swatches and the colour itself.
    /// </summary>
    [Serializable]
    public class PCTerrainGridColorDefinition
    {
        public int ColorIndex;
        public Color Color = Color.white;

        /// <summary>
        /// The colour as the grid and mesh shaders read it: the colour with the swatch index in its
        /// alpha channel.
        /// </summary>
        public Color GetColorForShader() => new Color(Color.r, Color.g, Color.b, ColorIndex / 255f);
    }
}
