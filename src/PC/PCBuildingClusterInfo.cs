using System;
using VM;

namespace PC
{
    /// <summary>
    /// The district a building belongs to; raises an event when it is set.
    /// </summary>
    public class PCBuildingClusterInfo : VMSerializableScriptableObject
    {
        public PCCluster Cluster { get; private set; }

        public event Action EventClusterSet;

        public void SetCluster(PCCluster cluster)
        {
            Cluster = cluster;
            EventClusterSet?.Invoke();
        }
    }
}
