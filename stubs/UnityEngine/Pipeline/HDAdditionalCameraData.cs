// Stand-in for UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData (Unity's high definition
// render pipeline), written for this project's stand-in engine.
namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// The pipeline's settings of the camera beside it; holds the anti-aliasing chosen.
    /// </summary>
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode
        {
            None = 0,
            FastApproximateAntialiasing = 1,
            TemporalAntialiasing = 2,
            SubpixelMorphologicalAntiAliasing = 3
        }

        public AntialiasingMode antialiasing;
    }
}
