using UnityEngine;

namespace VM
{
    /// <summary>
    /// Base of the library's and the game's assets, so that code can hold any of them (a selectable
    /// object's asset, an archetype) under one type.
    /// </summary>
    public class VMScriptableObject : ScriptableObject
    {
    }
}
