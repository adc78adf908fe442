// Stand-in for UnityEngine.LayerMask (Unity engine), written for this project's stand-in engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A set of layers as a bit mask (bit n is layer n). With no project settings to read, layer names
    /// come from a small table: Unity's built-in ones, and any other name gets the next free layer
    /// from 6 up the first time it is asked for.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 }
        };

        private static int NextFreeLayer = 6;

        [SerializeField]
        private int Mask;

        public int value
        {
            get => Mask;
            set => Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.Mask;

        public static implicit operator LayerMask(int mask) => new LayerMask { Mask = mask };

        /// <summary>The layer index of a name; -1 for an empty name or when all 32 layers are taken.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (Layers)
            {
                if (!Layers.TryGetValue(layerName, out var layer))
                {
                    if (NextFreeLayer > 31)
                    {
                        return -1;
                    }
                    layer = NextFreeLayer++;
                    Layers.Add(layerName, layer);
                }
                return layer;
            }
        }

        /// <summary>The mask with the bits of the named layers set.</summary>
        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var layerName in layerNames)
            {
                var layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
