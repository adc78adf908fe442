using System.Collections.Generic;

namespace PC.Traits
{
    /// <summary>
    /// A trait that generates the resources it names.
    /// </summary>
    public class PCTraitInstanceGenerateResource : PCTraitInstance
    {
        public PCTraitInstanceGenerateResource(PCTraitAsset asset, string owner) : base(asset, owner)
        {
        }

        public List<PCResource> GetAffectedResources() => Asset.AffectedResources;
    }
}
