using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Laws
{
    /// <summary>
    /// A law of the law tree as content: its category, influence cost, cooldown, the laws it needs
    /// and excludes, and what it makes available.
    /// </summary>
    public class PCLawAsset : ScriptableObject
    {
        /// <summary>
        /// What a law in force makes available.
        /// </summary>
        public enum EEffect
        {
            None,
            DistrictAdministration,
            ExtendedShift
        }

        [Serializable]
        public class DataTuple
        {
            public string ID;
            public string NameKey;
            public string DescriptionKey;
            public string Category;
            public int InfluenceCost;

            /// <summary>
            /// Game ticks before another law can be established once this one is.
            /// </summary>
            public int CooldownTicks;

            public EEffect Effect;

            /// <summary>
            /// IDs of the laws of which one must be established first.
            /// </summary>
            public List<string> ParentLaws = new List<string>();

            /// <summary>
            /// IDs of the laws that can't be in force together with this one.
            /// </summary>
            public List<string> ExcludingLaws = new List<string>();
        }

        public DataTuple Data = new DataTuple();
    }
}
