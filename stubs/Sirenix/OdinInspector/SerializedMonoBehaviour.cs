// Stand-in for Odin Inspector's SerializedMonoBehaviour (Sirenix), written for this project's stand-in engine.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// A MonoBehaviour whose dictionaries, interfaces and other fields Unity can't serialize are
    /// kept too; the stand-in engine keeps every serialized field, so nothing more is needed here.
    /// </summary>
    public abstract class SerializedMonoBehaviour : MonoBehaviour
    {
    }
}
