using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The districts of the island and the dividers whose walls part them, with the events of
    /// their changes.
    /// </summary>
    public class PCClusterManagerState : ScriptableObject
    {
        public List<PCCluster> Clusters { get; } = new List<PCCluster>();
        public List<PCClustersDivider> ClustersDividers { get; } = new List<PCClustersDivider>();

        /// <summary>
        /// Set once the first district became active.
        /// </summary>
        public bool FirstClusterActivated { get; set; }

        public event Action<PCCluster> EventClusterCreated;
        public event Action<PCCluster> EventClusterRemoved;
        public event Action<PCCluster> EventNonSerializedTilesInClusterRangeChanged;
        public event Action<PCClusterWall> EventNonSerializedClusterWallCreated;
        public event Action<PCClusterWall> EventNonSerializedClusterWallRemoved;
        public event Action EventNonSerializedClustersStateChanged;

        /// <summary>
        /// Raised when something asks to open the districts view.
        /// </summary>
        public event Action EventNonSerializedClusterViewShowRequested;

        public void RaiseClusterCreated(PCCluster cluster) => EventClusterCreated?.Invoke(cluster);

        public void RaiseClusterRemoved(PCCluster cluster) => EventClusterRemoved?.Invoke(cluster);

        public void RaiseTilesInClusterRangeChanged(PCCluster cluster) => EventNonSerializedTilesInClusterRangeChanged?.Invoke(cluster);

        public void RaiseClusterWallCreated(PCClusterWall wall) => EventNonSerializedClusterWallCreated?.Invoke(wall);

        public void RaiseClusterWallRemoved(PCClusterWall wall) => EventNonSerializedClusterWallRemoved?.Invoke(wall);

        public void RaiseClustersStateChanged() => EventNonSerializedClustersStateChanged?.Invoke();
    }
}
