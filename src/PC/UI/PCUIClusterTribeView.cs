/*
 * Holds the tribe and cluster that a tribe row in the cluster detail panel was set up with.
 */
using PC.Citizens;
using TMPro;
using UnityEngine;

namespace PC.UI
{
    public class PCUIClusterTribeView : PCUIView
    {
        private PCCitizenTribe Tribe;
        private PCCluster Cluster;

        public void Setup(PCCitizenTribe tribe, PCCluster cluster)
        {
            Tribe = tribe;
            Cluster = cluster;
        }
    }
}
