// Stand-in for UnityEngine.Shader (Unity engine), written for this project's stand-in engine: its
// property ids and the global values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Shader property names and the ids that stand for them.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, int> GlobalInts = new Dictionary<int, int>();

        /// <summary>
        /// The id of a property name: the same name always gives the same id.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
            {
                id = Ids.Count + 1;
                Ids[name] = id;
            }
            return id;
        }

        /// <summary>
        /// Sets a property for every material that doesn't set it itself.
        /// </summary>
        public static void SetGlobalInt(int nameID, int value) => GlobalInts[nameID] = value;
    }
}
