using System;
using System.Collections.Generic;
using PC.TerrainGrid;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// The run-time data of logistics: the receivers, the paths worked out, the logistic actions
    /// (scavenge areas, exploration flags) under way and the most allowed, the road tiles paid,
    /// the ladders of platforms, and the events of their changes.
    /// </summary>
    public class PCLogisticManagerState : ScriptableObject
    {
        private readonly Dictionary<PCLogisticRoad, int> RoadPriceCounters = new Dictionary<PCLogisticRoad, int>();

        public List<PCLogisticRequestReceiver> Receivers { get; } = new List<PCLogisticRequestReceiver>();
        public List<PCLogisticPath> Paths { get; } = new List<PCLogisticPath>();

        /// <summary>
        /// The tiles of platforms' edges reached by a ladder.
        /// </summary>
        public HashSet<PCTerrainGridTile> LadderTiles { get; } = new HashSet<PCTerrainGridTile>();

        public int CurrentLogisticActions { get; private set; }
        public int MaxLogisticActions { get; set; }
        public bool CanStartNewLogisticAction => CurrentLogisticActions < MaxLogisticActions;

        /// <summary>
        /// How many paths too long for a carrier were found.
        /// </summary>
        public int LongPathsDetected { get; private set; }

        public event Action NonSerializedLogisticActionsCountChangedEvent;
        public event Action<PCLogisticRoad> EventNonSerializedConstructionModeOn;
        public event Action EventNonSerializedConstructionModeOff;
        public event Action<PCLogisticRequestProvider> EventNonSerializedLogisticRequestProviderAdded;
        public event Action<PCLogisticRequestProvider> EventNonSerializedLogisticRequestProviderRemoved;
        public event Action<PCLogisticRequestReceiver> EventNonSerializedLogisticRequestReceiverAdded;
        public event Action<PCLogisticRequestReceiver> EventNonSerializedLogisticRequestReceiverRemoved;

        public void ChangeLogisticActionsCount(int delta)
        {
            CurrentLogisticActions = Mathf.Max(0, CurrentLogisticActions + delta);
            NonSerializedLogisticActionsCountChangedEvent?.Invoke();
        }

        public void NotifyConstructionModeOn(PCLogisticRoad road) => EventNonSerializedConstructionModeOn?.Invoke(road);

        public void NotifyConstructionModeOff() => EventNonSerializedConstructionModeOff?.Invoke();

        public void RaiseProviderAdded(PCLogisticRequestProvider provider) => EventNonSerializedLogisticRequestProviderAdded?.Invoke(provider);

        public void RaiseProviderRemoved(PCLogisticRequestProvider provider) => EventNonSerializedLogisticRequestProviderRemoved?.Invoke(provider);

        /// <summary>
        /// Adds a receiver whose workers become carriers.
        /// </summary>
        public void RegisterReceiver(PCLogisticRequestReceiver receiver)
        {
            if (receiver && !Receivers.Contains(receiver))
            {
                Receivers.Add(receiver);
                EventNonSerializedLogisticRequestReceiverAdded?.Invoke(receiver);
            }
        }

        public void UnregisterReceiver(PCLogisticRequestReceiver receiver)
        {
            if (Receivers.Remove(receiver))
            {
                EventNonSerializedLogisticRequestReceiverRemoved?.Invoke(receiver);
            }
        }

        /// <summary>
        /// How many tiles of the road were ordered, which sets when the next one costs.
        /// </summary>
        public int GetRoadPriceCounter(PCLogisticRoad road) => road && RoadPriceCounters.TryGetValue(road, out int count) ? count : 0;

        public void AddToRoadPriceCounter(PCLogisticRoad road, int tiles) => RoadPriceCounters[road] = GetRoadPriceCounter(road) + tiles;

        public void NotifyLongPathDetected() => LongPathsDetected++;
    }
}
