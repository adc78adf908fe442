using System.Collections.Generic;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// A bridge's look: it spans from where it stands; a move refreshes it at once or marks it
    /// to be refreshed with the others at the end of the placing step.
    /// </summary>
    public class PCWorldViewBridgeVisualController : MonoBehaviour, IIconBridgeVisualController
    {
        /// <summary>
        /// The bridges waiting to be refreshed.
        /// </summary>
        public static HashSet<PCWorldViewBridgeVisualController> MarkedToUpdate { get; } = new HashSet<PCWorldViewBridgeVisualController>();

        public Vector3 SpanPosition { get; private set; }
        public int UpdatedAtFrame { get; private set; } = -1;

        public void MarkToUpdate() => MarkedToUpdate.Add(this);

        public void OnPositionChanged() => UpdateVisualization();

        /// <summary>
        /// Spans the bridge from where it stands now.
        /// </summary>
        public void UpdateVisualization()
        {
            SpanPosition = transform.position;
            UpdatedAtFrame = Time.frameCount;
            MarkedToUpdate.Remove(this);
        }
    }
}
