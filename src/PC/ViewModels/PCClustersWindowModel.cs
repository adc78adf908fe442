namespace PC.ViewModels
{
    /// <summary>
    /// State of the districts window: the district on each side and the content it shows.
    /// </summary>
    public class PCClustersWindowModel
    {
        public enum EClustersWindowMode
        {
            Districts,
            Statuses
        }

        /// <summary>
        /// The base district.
        /// </summary>
        public PCCluster LeftSideCluster { get; set; }

        /// <summary>
        /// The district citizens are moved to or from.
        /// </summary>
        public PCCluster RightSideCluster { get; set; }

        public EClustersWindowMode ActiveCategoryMode { get; set; }

        public bool StatusesActive => ActiveCategoryMode == EClustersWindowMode.Statuses;
    }
}
