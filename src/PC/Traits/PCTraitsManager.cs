using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.Traits
{
    /// <summary>
    /// The traits of the game, read from data/: puts the traits of tribes and leaders into and out
    /// of force and answers which are in force.
    /// </summary>
    public class PCTraitsManager : ScriptableObject
    {
        public List<PCTraitAsset> Traits = new List<PCTraitAsset>();

        private PCTraitsManagerState State;

        public PCTraitsManagerState GetState()
        {
            if (!State)
            {
                State = CreateInstance<PCTraitsManagerState>();
            }
            return State;
        }

        public PCTraitAsset GetTraitAsset(string id) => Traits.Find(t => t && t.Data.ID == id);

        /// <summary>
        /// The traits in force of the given kind; those that are part of another trait only when asked.
        /// </summary>
        public List<PCTraitInstance> GetActivatedTraitsByType(PCDataTraitsTuple.EFunctionalType functionalType, bool includeChildTraits = false) =>
            GetState().ActiveTraits.Where(t => t.FunctionalType == functionalType && (includeChildTraits || !t.HasParent())).ToList();

        public void SetTraitActive(PCTraitInstance trait, bool active)
        {
            if (trait.IsActivated == active)
            {
                return;
            }
            trait.SetActivated(active);
            if (active)
            {
                GetState().ActiveTraits.Add(trait);
            }
            else
            {
                GetState().ActiveTraits.Remove(trait);
            }
            GetState().RaiseActiveTraitsChanged(trait, active);
        }
    }
}
