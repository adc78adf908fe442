/*
 * Keeps every point of interest made through AddPointOfInterest and marks one as found on request,
 * so listeners get both the point's own state event and this manager's found event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Buildings
{
    /// <summary>
    /// The points of interest in the world; raises an event when one is found.
    /// </summary>
    public class PCPointOfInterestManager : ScriptableObject
    {
        public List<PCPointOfInterestInstance> PointsOfInterest { get; } = new List<PCPointOfInterestInstance>();

        public event Action<PCPointOfInterestInstance> EventPointOfInterestFound;

        public PCPointOfInterestInstance AddPointOfInterest(PCPointOfInterestAsset asset, PCBuildingDerelictModule module)
        {
            var point = PCPointOfInterestInstance.Create(asset, module);
            PointsOfInterest.Add(point);
            return point;
        }

        public void FindPointOfInterest(PCPointOfInterestInstance point)
        {
            point.SetState(PCPointOfInterestInstance.State.Found);
            // The found event fires even when the point was already found, although SetState then
            // raised nothing.
            EventPointOfInterestFound?.Invoke(point);
        }
    }
}
