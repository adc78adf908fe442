using System.Collections.Generic;

namespace PC.Traits
{
    /// <summary>
    /// A trait that changes the construction cost of the buildings it names.
    /// </summary>
    public class PCTraitInstanceModifyConstructionCost : PCTraitInstance
    {
        public PCTraitInstanceModifyConstructionCost(PCTraitAsset asset, string owner) : base(asset, owner)
        {
        }

        public List<PCBuilding> GetAffectedBuildings() => Asset.AffectedBuildings;
    }
}
