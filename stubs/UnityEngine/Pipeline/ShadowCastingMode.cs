// Stand-in for UnityEngine.Rendering.ShadowCastingMode (Unity engine), written for this project's
// stand-in engine.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
