// Stand-in for UnityEngine.Graphics (Unity engine), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Drawing straight to the screen; the stand-in has no screen to draw on.
    /// </summary>
    public static class Graphics
    {
        /// <summary>
        /// Draws the texture over the screen through the material's shader: nothing to draw on.
        /// </summary>
        public static void Blit(Texture source, Material material)
        {
        }
    }
}
