using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A kind of resource deposit (a forest, a scrap pile...), read from data/: what it holds,
    /// the research it needs to be worked and whether it grows back.
    /// </summary>
    public class PCResourceDepositAsset : ScriptableObject
    {
        [Serializable]
        public class DepositData
        {
            public string ID;
            public string Name;

            /// <summary>
            /// The resources a deposit of this kind holds by id.
            /// </summary>
            public Dictionary<string, int> Resources = new Dictionary<string, int>();

            /// <summary>
            /// The perks that must be researched before it can be worked.
            /// </summary>
            public List<string> RequiredTech = new List<string>();

            /// <summary>
            /// What it grows back a tick, as a share of its full amounts; 0: it does not.
            /// </summary>
            public float RegenerationPerTick;
        }

        public DepositData Data = new DepositData();
        public GameObject ResourceRegenerationEffect;
    }
}
