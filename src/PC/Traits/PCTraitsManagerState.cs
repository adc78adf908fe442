using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Traits
{
    /// <summary>
    /// The traits of the running game and those in force, with an event when one comes into or out of force.
    /// </summary>
    public class PCTraitsManagerState : ScriptableObject
    {
        public readonly List<PCTraitInstance> ActiveTraits = new List<PCTraitInstance>();

        /// <summary>
        /// Raised with the trait and whether it is in force now.
        /// </summary>
        public event Action<PCTraitInstance, bool> EventActiveTraitsChanged;

        public void RaiseActiveTraitsChanged(PCTraitInstance trait, bool active) => EventActiveTraitsChanged?.Invoke(trait, active);
    }
}
