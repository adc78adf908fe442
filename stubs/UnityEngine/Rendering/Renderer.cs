// Stand-in for UnityEngine.Renderer (Unity engine), written for this project's stand-in engine. The
// stand-in draws nothing: a renderer holds its materials and switches.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// What draws an object: its material slots, whether it is on, and how it casts shadows.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField]
        private Material[] Materials = Array.Empty<Material>();

        [SerializeField]
        private bool Enabled = true;

        [SerializeField]
        private ShadowCastingMode ShadowCasting = ShadowCastingMode.On;

        /// <summary>
        /// The copies <see cref="materials"/> made for this renderer, so each slot is copied once.
        /// </summary>
        [NonSerialized]
        private List<Material> OwnCopies = new List<Material>();

        public bool enabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        /// <summary>
        /// Whether a camera would draw it: the stand-in culls nothing, so it is while the renderer
        /// is on and its object active.
        /// </summary>
        public bool isVisible => Enabled && gameObject.activeInHierarchy;

        public ShadowCastingMode shadowCastingMode
        {
            get => ShadowCasting;
            set => ShadowCasting = value;
        }

        /// <summary>
        /// A copy of the material slots; a changed array takes effect when it is set back.
        /// </summary>
        public Material[] sharedMaterials
        {
            get => (Material[])Materials.Clone();
            set => Materials = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => Materials.Length > 0 ? Materials[0] : null;
            set => SetFirstSlot(value);
        }

        /// <summary>
        /// The materials of this renderer alone: the first read copies each shared material, as
        /// Unity does, so changing them leaves other renderers alone.
        /// </summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < Materials.Length; i++)
                {
                    Materials[i] = OwnCopy(Materials[i]);
                }
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        public Material material
        {
            get
            {
                if (Materials.Length == 0)
                {
                    return null;
                }
                return Materials[0] = OwnCopy(Materials[0]);
            }
            set => SetFirstSlot(value);
        }

        /// <summary>
        /// The world box around what it draws.
        /// </summary>
        public Bounds bounds => WorldBounds.Of(transform, LocalBounds);

        /// <summary>
        /// The box around what it draws, in its own space; a renderer with no mesh draws a point.
        /// </summary>
        protected virtual Bounds LocalBounds => default;

        private Material OwnCopy(Material shared)
        {
            if (shared == null || OwnCopies.Contains(shared))
            {
                return shared;
            }
            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            OwnCopies.Add(copy);
            return copy;
        }

        private void SetFirstSlot(Material value)
        {
            if (Materials.Length == 0)
            {
                Materials = new Material[1];
            }
            Materials[0] = value;
        }
    }
}
