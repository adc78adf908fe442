// Stand-in for UnityEngine.ParticleSystemRenderer (Unity engine), written for this project's
// stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Draws the particles of the ParticleSystem beside it with its material.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
    }
}
