using System;
using UnityEngine;

namespace PC.GameEvents
{
    /// <summary>
    /// One choice of a game event as content: its text, the perk it needs and what choosing it does.
    /// </summary>
    public class PCGameEventChoiceAsset : ScriptableObject
    {
        [Serializable]
        public class DataTuple
        {
            public string ID;
            public string TextKey;

            /// <summary>
            /// ID of the perk that must be unlocked for the choice to be available; empty for none.
            /// </summary>
            public string RequiredPerk;

            /// <summary>
            /// Event flag set when the choice is made; empty for none.
            /// </summary>
            public string SetFlag;

            /// <summary>
            /// ID of the perk unlocked when the choice is made; empty for none.
            /// </summary>
            public string UnlockPerk;
        }

        public DataTuple Data = new DataTuple();
    }
}
