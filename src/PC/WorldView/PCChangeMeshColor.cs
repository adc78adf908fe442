/*
 * Tints one renderer's material colour and restores the colour it had at Initialize. Initialize
 * must run first: before it, Reset restores white and SetColor only records the colour. In Unity,
 * reading or writing Renderer.material gives this renderer its own material instance, so other
 * renderers sharing the material are not tinted.
 */
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Tints a renderer's mesh with a colour (highlights, previews) and puts its own colour
    /// back on reset.
    /// </summary>
    public class PCChangeMeshColor
    {
        private Renderer TargetRenderer;
        private Color OriginalColor = Color.white;

        public Mesh TargetMesh { get; private set; }
        public bool WasInitialized { get; private set; }
        public bool Active { get; set; }
        public Color CurrentColor { get; private set; } = Color.white;

        public void Initialize(Renderer targetRenderer, Mesh targetMesh)
        {
            TargetRenderer = targetRenderer;
            TargetMesh = targetMesh;
            if (targetRenderer && targetRenderer.material)
            {
                OriginalColor = targetRenderer.material.color;
            }
            // CurrentColor starts as the remembered colour, or white when there was no renderer or
            // material.
            CurrentColor = OriginalColor;
            WasInitialized = true;
        }

        public void SetColor(Color color)
        {
            CurrentColor = color;
            if (TargetRenderer && TargetRenderer.material)
            {
                TargetRenderer.material.color = color;
            }
        }

        public void Reset() => SetColor(OriginalColor);
    }
}
