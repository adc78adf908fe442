using System;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// Shows the structures that wait to be needed when the world is about to show them: the
    /// world view shows one from its pooled models if it can, otherwise the structure is set up.
    /// </summary>
    public class PCStructureInstanceLazyInitializationController : MonoBehaviour
    {
        /// <summary>
        /// Asks the world to show the structure from its pool; true when it did.
        /// </summary>
        public event Func<PCStructureInstance, bool> EventTryShowLazyStructureInWorld;

        public bool TryShowLazyStructure(PCStructureInstance structure)
        {
            if (!structure || !structure.RequiredLazyInitialization)
            {
                return false;
            }
            bool shown = EventTryShowLazyStructureInWorld != null && EventTryShowLazyStructureInWorld(structure);
            if (!shown)
            {
                structure.LazyInitialization();
            }
            return shown;
        }
    }
}
