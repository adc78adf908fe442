// Stand-in for Odin Inspector's SerializedScriptableObject (Sirenix), written for this project's stand-in engine.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// A ScriptableObject whose dictionaries, interfaces and other fields Unity can't serialize are
    /// kept too; the stand-in engine keeps every serialized field, so nothing more is needed here.
    /// </summary>
    public abstract class SerializedScriptableObject : ScriptableObject
    {
    }
}
