namespace PC.Citizens.Needs
{
    /// <summary>
    /// An activity a citizen has started.
    /// </summary>
    public class PCCitizenActivityInstance
    {
        public PCCitizenActivityAsset Asset { get; }

        public PCCitizenActivityInstance(PCCitizenActivityAsset asset)
        {
            Asset = asset;
        }
    }
}
