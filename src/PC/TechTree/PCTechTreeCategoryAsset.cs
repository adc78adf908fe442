using System;
using UnityEngine;

namespace PC.TechTree
{
    /// <summary>
    /// A category (vertical tree) of the tech tree: its name, colour and icon.
    /// </summary>
    public class PCTechTreeCategoryAsset : ScriptableObject
    {
        [Serializable]
        public class DataTuple
        {
            public string ID;
            public string NameKey;
        }

        public DataTuple Data = new DataTuple();
        public Color CategoryColor = Color.white;
        public Sprite Icon;
    }
}
