/*
 * Collects a storage's logistic tasks, grouped for display, and raises EventModelChanged when
 * something actually changes. Each Assign/Remove pair routes a command or request into its list or
 * keyed group. Scavenge requests go to the derelict or deposit map according to the scavenged
 * building, and stockpile pickups are keyed by resource. Groups are created on first add and
 * dropped when emptied. Adds ignore duplicates and removing an absent item stays silent, except
 * that setting ActiveTaskGroup and assigning construction commands always notify.
 */
using System;
using System.Collections.Generic;
using PC.Logistics;

namespace PC.ViewModels
{
    /// <summary>
    /// The tasks of one storage: constructions and demolitions in its range, scavenging of derelict
    /// buildings and of deposits, explorations, pickups from stockpiles and event pickups, with the
    /// group of tasks shown. Raises <see cref="EventModelChanged"/> when any of it changes.
    /// </summary>
    public class PCStorageTasksModel
    {
        /// <summary>
        /// Only stored and announced here; nothing in this model filters by it.
        /// </summary>
        public enum EActiveTaskGroup
        {
            All,
            Constructions,
            Scavenging,
            Explorations,
            Stockpiles,
            Events
        }

        private EActiveTaskGroup _ActiveTaskGroup;

        public event Action EventModelChanged;

        public PCLogisticRequestReceiver RequestReceiver { get; set; }

        public PCStructureInstance StorageInstance { get; set; }

        public EActiveTaskGroup ActiveTaskGroup
        {
            get => _ActiveTaskGroup;
            set
            {
                // Raises the change event even when the same group is set again.
                _ActiveTaskGroup = value;
                InvokeEventModelChanged();
            }
        }

        /// <summary>
        /// The construction and deconstruction commands in range, with the structure each works on.
        /// </summary>
        public Dictionary<PCStructureContent, PCStructureInstance> ConstructionCommandStructureInstances { get; } = new Dictionary<PCStructureContent, PCStructureInstance>();

        /// <summary>
        /// Scavenge requests of derelict buildings, by the scavenged structure.
        /// </summary>
        public Dictionary<PCStructureInstance, List<PCLogisticRequestScavenge>> DerelictScavengeRequestsDictionary { get; } = new Dictionary<PCStructureInstance, List<PCLogisticRequestScavenge>>();

        /// <summary>
        /// Scavenge requests of resource deposits, by the scavenged structure.
        /// </summary>
        public Dictionary<PCStructureInstance, List<PCLogisticRequestScavenge>> DepositScavengeRequestsDictionary { get; } = new Dictionary<PCStructureInstance, List<PCLogisticRequestScavenge>>();

        public List<PCLogisticRequestExplore> LogisticExploreRequests { get; } = new List<PCLogisticRequestExplore>();

        /// <summary>
        /// Pickups from production buildings' stockpiles, by resource.
        /// </summary>
        public Dictionary<PCResource, List<PCLogisticRequestResource>> StockpileResourceTransferDictionary { get; } = new Dictionary<PCResource, List<PCLogisticRequestResource>>();

        public List<PCLogisticRequestEvent> EventRequests { get; } = new List<PCLogisticRequestEvent>();

        public void InvokeEventModelChanged()
        {
            EventModelChanged?.Invoke();
        }

        public void AssignConstructionCommandToModel(PCStructureContent command)
        {
            // Indexer assignment: assigning a command again just refreshes its structure and still
            // notifies.
            ConstructionCommandStructureInstances[command] = command.GetStructureInstance();
            InvokeEventModelChanged();
        }

        public void RemoveConstructionCommandFromModel(PCStructureContent command)
        {
            if (ConstructionCommandStructureInstances.Remove(command))
            {
                InvokeEventModelChanged();
            }
        }

        /// <summary>
        /// A road command is listed once its structure exists.
        /// </summary>
        public void AssignRoadConstructionCommandToModel(PCStructureContent command)
        {
            // A road command without a structure instance yet is not listed until it is assigned
            // again once it has one.
            if (command && command.GetStructureInstance())
            {
                AssignConstructionCommandToModel(command);
            }
        }

        public void RemoveRoadConstructionCommandFromModel(PCStructureContent command)
        {
            RemoveConstructionCommandFromModel(command);
        }

        public void AssignScavengeRequestsToModel(PCLogisticRequestScavenge request)
        {
            // A request whose provider or logistic point is missing resolves to no structure and
            // is dropped.
            var structure = ScavengedStructure(request);
            if (!structure)
            {
                return;
            }
            AddToGroup(ScavengeRequestsOf(structure), structure, request);
        }

        public void RemoveScavengeRequestsFromModel(PCLogisticRequestScavenge request)
        {
            // Both maps are tried; RemoveFromGroups stops after its first hit, so there is at most
            // one notification per map.
            RemoveFromGroups(DerelictScavengeRequestsDictionary, request);
            RemoveFromGroups(DepositScavengeRequestsDictionary, request);
        }

        public void AssignExploreRequestsToModel(PCLogisticRequestExplore request)
        {
            AddToList(LogisticExploreRequests, request);
        }

        public void RemoveExploreRequestsFromModel(PCLogisticRequestExplore request)
        {
            RemoveFromList(LogisticExploreRequests, request);
        }

        public void AssignStockpileResourceToModel(PCLogisticRequestResource request)
        {
            // Requests with no resource have no group key and are ignored.
            if (request.Resource)
            {
                AddToGroup(StockpileResourceTransferDictionary, request.Resource, request);
            }
        }

        public void RemoveStockpileResourceFromModel(PCLogisticRequestResource request)
        {
            RemoveFromGroups(StockpileResourceTransferDictionary, request);
        }

        public void AssignEventRequestsToModel(PCLogisticRequestEvent request)
        {
            AddToList(EventRequests, request);
        }

        public void RemoveEventRequestsFromModel(PCLogisticRequestEvent request)
        {
            RemoveFromList(EventRequests, request);
        }

        private static PCStructureInstance ScavengedStructure(PCLogisticRequest request)
        {
            var provider = request.GetProvider();
            return provider && provider.LogisticPoint ? provider.LogisticPoint.StructureInstance : null;
        }

        private Dictionary<PCStructureInstance, List<PCLogisticRequestScavenge>> ScavengeRequestsOf(PCStructureInstance structure)
        {
            var building = structure.BuildingInstance;
            // Derelict buildings go to the derelict map; anything else, including structures with
            // no building instance, counts as a deposit.
            return building && building.Building.IsDerelict ? DerelictScavengeRequestsDictionary : DepositScavengeRequestsDictionary;
        }

        private void AddToGroup<TKey, TRequest>(Dictionary<TKey, List<TRequest>> groups, TKey key, TRequest request)
        {
            // A key's list is created on its first request.
            if (!groups.TryGetValue(key, out var requests))
            {
                groups[key] = requests = new List<TRequest>();
            }
            AddToList(requests, request);
        }

        private void RemoveFromGroups<TKey, TRequest>(Dictionary<TKey, List<TRequest>> groups, TRequest request)
        {
            // Only the first list holding the request loses it; a list left empty is removed with
            // its key, so no empty groups are shown.
            foreach (var pair in groups)
            {
                if (pair.Value.Remove(request))
                {
                    if (pair.Value.Count == 0)
                    {
                        groups.Remove(pair.Key);
                    }
                    InvokeEventModelChanged();
                    // Returning right after the dictionary removal keeps the foreach from going on
                    // over a modified dictionary, which would throw.
                    return;
                }
            }
        }

        private void AddToList<TRequest>(List<TRequest> requests, TRequest request)
        {
            // Duplicates are ignored and raise no event.
            if (!requests.Contains(request))
            {
                requests.Add(request);
                InvokeEventModelChanged();
            }
        }

        private void RemoveFromList<TRequest>(List<TRequest> requests, TRequest request)
        {
            if (requests.Remove(request))
            {
                InvokeEventModelChanged();
            }
        }
    }
}
