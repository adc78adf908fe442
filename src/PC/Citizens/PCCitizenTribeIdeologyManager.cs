namespace PC.Citizens
{
    /// <summary>
    /// The main and the secondary ideology of a tribe.
    /// </summary>
    public class PCCitizenTribeIdeologyManager
    {
        public PCCitizenIdeologyInstance MainIdeology { get; }
        public PCCitizenIdeologyInstance SecondaryIdeology { get; }

        public PCCitizenTribeIdeologyManager(PCCitizenTribe tribe, PCCitizenManager citizenManager)
        {
            var data = tribe.Asset.Data;
            if (tribe.Asset.MainIdeology)
            {
                MainIdeology = new PCCitizenIdeologyInstance(citizenManager.GetIdeology(tribe.Asset.MainIdeology), data.MainIdeologyLevel);
            }
            if (tribe.Asset.SecondaryIdeology)
            {
                SecondaryIdeology = new PCCitizenIdeologyInstance(citizenManager.GetIdeology(tribe.Asset.SecondaryIdeology), data.SecondaryIdeologyLevel);
            }
        }

        /// <summary>
        /// The tribe's holding of the ideology; false when the tribe does not hold it.
        /// </summary>
        public bool GetIdeologyInstance(PCCitizenIdeology ideology, out PCCitizenIdeologyInstance instance)
        {
            instance = MainIdeology?.Ideology == ideology ? MainIdeology : SecondaryIdeology?.Ideology == ideology ? SecondaryIdeology : null;
            return instance != null;
        }

        /// <summary>
        /// How far apart two tribes' ideologies are: the levels of the ideologies one holds
        /// against the other's.
        /// </summary>
        public int GetDifference(PCCitizenTribeIdeologyManager other)
        {
            int difference = 0;
            foreach (var own in new[] { MainIdeology, SecondaryIdeology })
            {
                foreach (var theirs in new[] { other.MainIdeology, other.SecondaryIdeology })
                {
                    if (own != null && theirs != null && own.Ideology.Asset.OpposingIdeology == theirs.Ideology.Asset)
                    {
                        difference += own.Value + theirs.Value;
                    }
                }
            }
            return difference;
        }
    }
}
