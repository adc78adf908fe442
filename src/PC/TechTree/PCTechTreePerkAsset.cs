using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.TechTree
{
    /// <summary>
    /// A perk of the tech tree as content: its place in the tree and its cost in research points
    /// (buildings name the perk that unlocks them).
    /// </summary>
    public class PCTechTreePerkAsset : ScriptableObject
    {
        [Serializable]
        public class DataTuple
        {
            public string ID;
            public string Name;
            public string NameKey;
            public string DescriptionKey;
            public string TreeCategory;
            public int Cost;

            /// <summary>
            /// A quest perk is granted by a quest's reward and can't be bought.
            /// </summary>
            public bool IsQuestPerk;

            /// <summary>
            /// IDs of the perks that must all be unlocked before this one can be.
            /// </summary>
            public List<string> ParentPerks = new List<string>();

        }

        public DataTuple Data = new DataTuple();
        public Sprite Icon;
    }
}
