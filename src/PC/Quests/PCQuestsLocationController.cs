using System;
using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using UnityEngine;

namespace PC.Quests
{
    /// <summary>
    /// The places on the map (tiles, structures, districts) that the started quests' conditions
    /// point at, with the marker to show there; tells the world views as they are registered and
    /// removed.
    /// </summary>
    public class PCQuestsLocationController : ScriptableObject
    {
        public enum MarkerType
        {
            Default,
            Build
        }

        /// <summary>
        /// For each quest, the locations of each condition (keyed by quest ID plus condition ID).
        /// </summary>
        public Dictionary<PCQuest, Dictionary<string, List<Tuple<object, MarkerType>>>> ProvideRegisteredLocations { get; } =
            new Dictionary<PCQuest, Dictionary<string, List<Tuple<object, MarkerType>>>>();

        public event Action<string, PCTerrainGridTile, MarkerType, PCQuest> EventNonSerializedTileLocationTargetRegistered;
        public event Action<string, PCTerrainGridTile> EventNonSerializedTileLocationTargetUnregistered;
        public event Action<string, PCStructureInstance, MarkerType, PCQuest> EventNonSerializedStructureLocationTargetRegistered;
        public event Action<string, PCStructureInstance> EventNonSerializedStructureLocationTargetUnregistered;
        public event Action<string, PCCluster, MarkerType, PCQuest> EventNonSerializedClusterLocationTargetRegistered;
        public event Action<string, PCCluster> EventNonSerializedClusterLocationTargetUnregistered;

        /// <summary>
        /// Adds a tile, structure or district as a location of the quest's condition.
        /// </summary>
        public void RegisterLocation(PCQuest quest, string questConditionID, object target, MarkerType markerType)
        {
            if (!ProvideRegisteredLocations.TryGetValue(quest, out var conditions))
            {
                ProvideRegisteredLocations[quest] = conditions = new Dictionary<string, List<Tuple<object, MarkerType>>>();
            }
            if (!conditions.TryGetValue(questConditionID, out var locations))
            {
                conditions[questConditionID] = locations = new List<Tuple<object, MarkerType>>();
            }
            locations.Add(new Tuple<object, MarkerType>(target, markerType));
            switch (target)
            {
                case PCTerrainGridTile tile:
                    EventNonSerializedTileLocationTargetRegistered?.Invoke(questConditionID, tile, markerType, quest);
                    break;
                case PCStructureInstance structure:
                    EventNonSerializedStructureLocationTargetRegistered?.Invoke(questConditionID, structure, markerType, quest);
                    break;
                case PCCluster cluster:
                    EventNonSerializedClusterLocationTargetRegistered?.Invoke(questConditionID, cluster, markerType, quest);
                    break;
            }
        }

        /// <summary>
        /// Removes the locations of the quest's condition, or of all its conditions when no ID is given.
        /// </summary>
        public void UnregisterLocations(PCQuest quest, string questConditionID = null)
        {
            if (!ProvideRegisteredLocations.TryGetValue(quest, out var conditions))
            {
                return;
            }
            foreach (var condition in conditions.Where(c => questConditionID == null || c.Key == questConditionID).ToList())
            {
                conditions.Remove(condition.Key);
                foreach (var location in condition.Value)
                {
                    switch (location.Item1)
                    {
                        case PCTerrainGridTile tile:
                            EventNonSerializedTileLocationTargetUnregistered?.Invoke(condition.Key, tile);
                            break;
                        case PCStructureInstance structure:
                            EventNonSerializedStructureLocationTargetUnregistered?.Invoke(condition.Key, structure);
                            break;
                        case PCCluster cluster:
                            EventNonSerializedClusterLocationTargetUnregistered?.Invoke(condition.Key, cluster);
                            break;
                    }
                }
            }
            if (conditions.Count == 0)
            {
                ProvideRegisteredLocations.Remove(quest);
            }
        }
    }
}
