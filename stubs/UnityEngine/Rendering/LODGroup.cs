// Stand-in for UnityEngine.LODGroup and UnityEngine.LOD (Unity engine), written for this project's
// stand-in engine. The stand-in draws nothing, so no level is chosen by distance: the group holds
// its levels and the level forced on it.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The levels of detail of an object, nearest first.
    /// </summary>
    public class LODGroup : Component
    {
        [SerializeField]
        private LOD[] Lods = Array.Empty<LOD>();

        [SerializeField]
        private float Size = 1f;

        [SerializeField]
        private bool Enabled = true;

        /// <summary>
        /// The level drawn whatever the distance; -1 lets the distance choose.
        /// </summary>
        [field: NonSerialized]
        public int ForcedLevel { get; private set; } = -1;

        public bool enabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        /// <summary>
        /// The size of the object in its own space, against which the levels' screen heights are
        /// measured.
        /// </summary>
        public float size
        {
            get => Size;
            set => Size = value;
        }

        /// <summary>
        /// A copy of the levels; a changed level takes effect when they are set back.
        /// </summary>
        public LOD[] GetLODs() => Lods.Select(l => new LOD { renderers = (Renderer[])l.renderers?.Clone() }).ToArray();

        public void SetLODs(LOD[] lods) => Lods = lods.Select(l => new LOD { renderers = (Renderer[])l.renderers?.Clone() }).ToArray();

        public void ForceLOD(int index) => ForcedLevel = index;
    }

    /// <summary>
    /// One level of detail: the renderers drawn at that level.
    /// </summary>
    [Serializable]
    public struct LOD
    {
        public Renderer[] renderers;
    }
}
