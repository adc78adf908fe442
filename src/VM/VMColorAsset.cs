using System;
using System.Collections.Generic;
using UnityEngine;

namespace VM
{
    /// <summary>
    /// A named colour of the game's palette in its variants (main, lighter, darker...); the first
    /// variant is the main one.
    /// </summary>
    [CreateAssetMenu(fileName = "VMColorAsset", menuName = "VM/Colors/ColorAsset")]
    public class VMColorAsset : VMScriptableObject
    {
        [Serializable]
        public class Variant
        {
            public string Name;
            public Color Color = Color.white;
        }

        public List<Variant> Variants = new List<Variant>();

        public Variant GetMainVariant()
        {
            return Variants.Count > 0 ? Variants[0] : null;
        }
    }
}
