using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.GameEvents
{
    /// <summary>
    /// A game event as content: when it happens, where on the map it waits to be opened, and its choices.
    /// </summary>
    public class PCGameEventAsset : ScriptableObject
    {
        [Serializable]
        public class DataTuple
        {
            public string ID;
            public string TitleKey;
            public string DescriptionKey;

            /// <summary>
            /// A silent event is applied without opening the event window.
            /// </summary>
            public bool Silent;

            /// <summary>
            /// Game tick at which the event happens; negative when only <see cref="RequiredFlag"/> starts it.
            /// </summary>
            public int TriggerTick = -1;

            /// <summary>
            /// Event flag whose setting starts the event (and is used up by it); empty for none.
            /// </summary>
            public string RequiredFlag;

            /// <summary>
            /// Game ticks the event waits at its tile before it opens by itself; 0 opens it at once.
            /// </summary>
            public int TimeoutTicks;
            public int TileX = -1;
            public int TileY = -1;

            /// <summary>
            /// The event unlocks electricity: its window shows the electricity icon.
            /// </summary>
            public bool IsUnlockElectricity;

            /// <summary>
            /// The event brings a new clan: its window shows the clan's people.
            /// </summary>
            public bool IsNewClanEvent;
        }

        public DataTuple Data = new DataTuple();
        [SerializeField] private List<PCGameEventChoiceAsset> Choices = new List<PCGameEventChoiceAsset>();

        public IReadOnlyList<PCGameEventChoiceAsset> ChoicesReadOnly => Choices;
    }
}
