using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;

namespace PC.Traits
{
    /// <summary>
    /// A trait that changes something of the tribes it names.
    /// </summary>
    public class PCTraitInstanceModifyTribeFeature : PCTraitInstance
    {
        public List<PCCitizenTribe> AffectedTribes { get; }

        public PCTraitInstanceModifyTribeFeature(PCTraitAsset asset, string owner, Func<string, PCCitizenTribe> findTribe) : base(asset, owner)
        {
            AffectedTribes = asset.AffectedTribes.Select(findTribe).Where(t => t).ToList();
        }
    }
}
