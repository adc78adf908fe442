using System;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// How a state of structures shows (its name, icon and colour, whether it warns), read from data/.
    /// </summary>
    public class PCStructureStateData : ScriptableObject
    {
        /// <summary>
        /// The states a structure or a deposit group can be in.
        /// </summary>
        public enum StructureState
        {
            Unlinked,
            NotEnoughBricks,
            NotEnoughRations,
            NeedsFuelDelivery,
            TankProductionStopped,
            ResidentsDied,
            Dead,
            PresetNoValidTile_NoBuildingWasPlaced,
            NoWorkers,
            NotInStorageRange
        }

        public StructureState State;
        public string Name;
        public Sprite Icon;
        public Color IconColor = Color.white;
        public bool IsWarning = true;
    }
}
