using System.Collections.Generic;
using UnityEngine;

namespace PC.Traits
{
    /// <summary>
    /// A trait of a tribe or a leader, read from data/, with what it affects.
    /// </summary>
    public class PCTraitAsset : ScriptableObject
    {
        public PCDataTraitsTuple Data = new PCDataTraitsTuple();
        public Sprite Icon;
        public List<string> AffectedTribes = new List<string>();
        public List<PCBuilding> AffectedBuildings = new List<PCBuilding>();
        public List<PCResource> AffectedResources = new List<PCResource>();
    }
}
