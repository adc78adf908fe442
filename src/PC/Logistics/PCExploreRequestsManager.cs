using System;
using System.Collections.Generic;
using System.Linq;

namespace PC.Logistics
{
    /// <summary>
    /// The exploration points set by the player and their requests; each point is a logistic
    /// action while it waits to be explored.
    /// </summary>
    public class PCExploreRequestsManager : PCAbstractRequestsManager
    {
        private readonly List<PCLogisticExplorationPoint> ExplorePoints = new List<PCLogisticExplorationPoint>();

        public event Action<PCLogisticExplorationPoint> EventNonSerializedProviderRegistered;

        /// <summary>
        /// A flag may be set on land no district reaches yet.
        /// </summary>
        public override bool IgnoreTerrainRestrictions => true;

        public IEnumerable<PCLogisticExplorationPoint> GetExplorePoints() => ExplorePoints.Where(p => p);

        /// <summary>
        /// Registers the point's provider and counts it as a logistic action.
        /// </summary>
        public void RegisterExplorationPoint(PCLogisticExplorationPoint point, PCLogisticRequestProvider provider)
        {
            ExplorePoints.Add(point);
            RegisterProvider(provider);
            LogisticManager.GetState().ChangeLogisticActionsCount(1);
            EventNonSerializedProviderRegistered?.Invoke(point);
        }

        public void UnregisterExplorationPoint(PCLogisticExplorationPoint point, PCLogisticRequestProvider provider)
        {
            if (ExplorePoints.Remove(point))
            {
                UnregisterProvider(provider);
                LogisticManager.GetState().ChangeLogisticActionsCount(-1);
            }
        }
    }
}
