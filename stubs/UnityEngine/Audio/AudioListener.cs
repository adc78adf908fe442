// Stand-in for UnityEngine's AudioListener (Unity audio), written for this project's stand-in engine.
namespace UnityEngine
{
    /// <summary>
    /// Where the scene is heard from; it plays nothing here.
    /// </summary>
    public class AudioListener : Behaviour
    {
    }
}
