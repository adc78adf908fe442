// Stand-in for UnityEngine.CanvasRenderer (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// The drawing part of a UI element; holds the alpha the game sets.
    /// </summary>
    public sealed class CanvasRenderer : Component
    {
        [System.NonSerialized]
        private float Alpha = 1f;

        public void SetAlpha(float alpha) => Alpha = alpha;

        public float GetAlpha() => Alpha;
    }
}
