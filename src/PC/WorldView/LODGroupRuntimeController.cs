using System.Linq;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Gives objects made at runtime the level-of-detail group that objects made in the editor carry.
    /// </summary>
    public static class LODGroupRuntimeController
    {
        /// <summary>
        /// When nothing in the object's tree has a LOD group, adds one to the object with a single
        /// level holding all its renderers.
        /// </summary>
        public static void AddLODGroupIfNotExist(GameObject visualObject)
        {
            if (!visualObject || visualObject.GetComponentsInChildren<LODGroup>(true).Any())
            {
                return;
            }

            var lodGroup = visualObject.AddComponent<LODGroup>();
            lodGroup.SetLODs(new[] { new LOD { renderers = visualObject.GetComponentsInChildren<Renderer>(true) } });
        }
    }
}
