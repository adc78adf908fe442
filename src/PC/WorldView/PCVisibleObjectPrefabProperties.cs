using System;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// How a prefab shows in the world: a plain primitive or a textured model, and the structure
    /// its object was first shown for; it tells when the cursor is over it.
    /// </summary>
    public class PCVisibleObjectPrefabProperties : MonoBehaviour
    {
        public bool IsPrimitive;
        public bool IsTexturedPrefab;

        public PCStructureInstance PreferredStructure { get; private set; }
        public int LastHoveredFrame { get; private set; } = -1;

        public event Action<PCVisibleObjectPrefabProperties> EventHovered;

        public void SetPreferredStructure(PCStructureInstance structure) => PreferredStructure = structure;

        public void OnHover()
        {
            LastHoveredFrame = Time.frameCount;
            EventHovered?.Invoke(this);
        }
    }
}
