namespace PC.Citizens
{
    /// <summary>
    /// An ideology in the running game.
    /// </summary>
    public class PCCitizenIdeology
    {
        public PCCitizenIdeologyAsset Asset { get; }

        public PCCitizenIdeology(PCCitizenIdeologyAsset asset)
        {
            Asset = asset;
        }
    }
}
