using System.Linq;
using PC.Citizens;

namespace PC.ViewModels
{
    /// <summary>
    /// One tribe in one district of the transfer screen: its citizens there with the pending
    /// transfer counted, and whether citizens of it can be added or moved.
    /// </summary>
    public class PCCitizenTribeInfoInClusterModel
    {
        public PCCitizenTribe Tribe { get; }

        public PCCluster Cluster { get; }

        /// <summary>
        /// Citizens coming into the district (positive) or leaving it (negative) once the transfer
        /// is applied.
        /// </summary>
        public int TransferCount { get; set; }

        public bool CanCitizenBeAdded { get; set; }

        public bool IsAvailableForTransfer { get; set; }

        /// <summary>
        /// The tribe's healthy citizens in the district after the pending transfer.
        /// </summary>
        public int PopulationCountWithTransferIncluded =>
            Cluster.ClusterCitizenManager.Citizens.Count(c => c.Tribe == Tribe && !c.CitizenDiseaseManager.IsSick()) + TransferCount;

        /// <summary>
        /// The tribe's citizens in the district, sick ones too, after the pending transfer.
        /// </summary>
        public int PopulationCountAllowSickWithTransferIncluded =>
            Cluster.ClusterCitizenManager.Citizens.Count(c => c.Tribe == Tribe) + TransferCount;

        public PCCitizenTribeInfoInClusterModel(PCCitizenTribe tribe, PCCluster cluster)
        {
            Tribe = tribe;
            Cluster = cluster;
        }
    }
}
