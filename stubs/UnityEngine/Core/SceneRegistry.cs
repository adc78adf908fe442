// Part of the stand-in Unity engine: what the one open scene holds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The root objects of the scene, its scripts and the scriptable objects in memory.
    /// </summary>
    internal static class SceneRegistry
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();

        internal static IEnumerable<GameObject> AllGameObjects() => Roots.ToList().SelectMany(r => r.SelfAndDescendants(true));
    }
}
