using PC.Traits;

namespace PC.Citizens
{
    /// <summary>
    /// Which traits in force act on a citizen: those of its tribe and its tribe's leader, and
    /// those acting on all citizens.
    /// </summary>
    public class PCCitizenTraitsManager
    {
        private readonly PCCitizen Owner;

        public PCCitizenTraitsManager(PCCitizen owner)
        {
            Owner = owner;
        }

        public bool IsAffectedByTrait(PCTraitInstance trait)
        {
            if (!trait.IsActivated)
            {
                return false;
            }
            if (trait.FunctionalType == PCDataTraitsTuple.EFunctionalType.AffectingCitizensGlobally)
            {
                return true;
            }
            var tribe = Owner.Tribe;
            return tribe.GetOwnTraits().Contains(trait) || (tribe.TribeLeader && tribe.TribeLeader.GetTraits().Contains(trait));
        }
    }
}
