// Stand-in for the effects of UnityEngine.Rendering.HighDefinition (Unity's high definition render
// pipeline) that the game switches, written for this project's stand-in engine.
namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// The camera's exposure; the compensation brightens (above 0) or darkens the picture.
    /// </summary>
    public sealed class Exposure : VolumeComponent
    {
        public FloatParameter compensation = new FloatParameter(0f);
    }

    public sealed class Bloom : VolumeComponent
    {
    }

    public sealed class AmbientOcclusion : VolumeComponent
    {
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
    }

    /// <summary>
    /// Blurs what lies off the focus distance.
    /// </summary>
    public sealed class DepthOfField : VolumeComponent
    {
    }
}
