// Stand-in for UnityEngine.Shader (Unity engine), written for this project's stand-in engine: its
// property ids.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Shader property names and the ids that stand for them.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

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
    }
}
