namespace PC
{
    /// <summary>
    /// The health of one district: it is contaminated while some of its citizens are sick.
    /// </summary>
    public class PCClusterDiseaseManager
    {
        private readonly PCCluster Cluster;

        public PCClusterDiseaseManager(PCCluster cluster)
        {
            Cluster = cluster;
        }

        public bool IsContaminated => Cluster.ClusterCitizenManager && Cluster.ClusterCitizenManager.GetTotalSickCitizens() > 0;
    }
}
