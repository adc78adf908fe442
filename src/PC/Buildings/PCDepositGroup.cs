/*
 * Manages scavenge areas: each area holds the deposit buildings found in it and keeps one carrier
 * request for each. Initialize finds the deposits with GetSelectedData and returns any group
 * already covering the same deposits. Otherwise it builds the priority and states and registers
 * the group with the scavenge manager and the group manager. SetArea keeps DepositsByRequests, the
 * request-to-building map, in step with the chosen buildings. ExecuteRequest and
 * IsRequestRepeatable both read that map to find a trip's deposit. Refresh drops exhausted
 * deposits and disposes the group once none remain, and Dispose undoes each step of Initialize
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC.Buildings
{
    /// <summary>
    /// A scavenge area: a circle (or a rectangle grown by the circle's radius) over deposits. It
    /// asks for a carrier trip to each of its deposits until they run out; each trip brings back
    /// what a carrier takes of the resources chosen. It is a logistic action while it lasts, and
    /// it keeps warnings of missing storages or workers.
    /// </summary>
    public class PCDepositGroup : PCLogisticRequestProvider, IDepositGroup, IPCLogisticPriorityProvider
    {
        /// <summary>
        /// The tiles and the radius that make up the area.
        /// </summary>
        public class AreaData
        {
            public PCTerrainGridTile Tile1 { get; }
            public PCTerrainGridTile Tile2 { get; }
            public int CircleRange { get; }

            public AreaData(PCTerrainGridTile tile1, PCTerrainGridTile tile2, int circleRange)
            {
                Tile1 = tile1;
                // A missing second tile makes the area a circle around the first tile.
                Tile2 = tile2 ?? tile1;
                CircleRange = circleRange;
            }

            /// <summary>
            /// Whether the tile lies in the area: in the rectangle of its two tiles grown by its
            /// radius, rounded as a circle.
            /// </summary>
            public bool IsTileInRange(PCTerrainGridTile tile)
            {
                if (tile == null)
                {
                    return false;
                }
                // dx is how far the tile lies outside the rectangle's column span, and 0 inside
                // it; dy does the same for rows. With corners (2,2) and (5,3) and radius 2, tile
                // (6,4) gives 1+1 = 2 ≤ 4 and is in. Tile (7,4) gives 4+1 = 5 and is out.
                int dx = Mathf.Max(0, Mathf.Min(Tile1.GlobalIndex_X, Tile2.GlobalIndex_X) - tile.GlobalIndex_X, tile.GlobalIndex_X - Mathf.Max(Tile1.GlobalIndex_X, Tile2.GlobalIndex_X));
                int dy = Mathf.Max(0, Mathf.Min(Tile1.GlobalIndex_Y, Tile2.GlobalIndex_Y) - tile.GlobalIndex_Y, tile.GlobalIndex_Y - Mathf.Max(Tile1.GlobalIndex_Y, Tile2.GlobalIndex_Y));
                return dx * dx + dy * dy <= CircleRange * CircleRange;
            }

            public PCTerrainGridTile GetCenterTile()
            {
                var grid = PCTerrainGridController.Instance;
                // The midpoint uses integer division, so corners (2,2) and (5,3) give (3,2).
                // Without a grid, or with no tile there, the first tile is used.
                var tile = grid ? grid.GetTile((Tile1.GlobalIndex_X + Tile2.GlobalIndex_X) / 2, (Tile1.GlobalIndex_Y + Tile2.GlobalIndex_Y) / 2) : null;
                return tile ?? Tile1;
            }
        }

        /// <summary>
        /// One resource of the deposits of an area: which deposits hold it and whether it is
        /// gathered.
        /// </summary>
        public class ResourceData
        {
            public PCResource Resource { get; }
            public List<PCResourceDepositInstance> Deposits { get; } = new List<PCResourceDepositInstance>();
            public bool Active { get; set; } = true;

            public ResourceData(PCResource resource)
            {
                Resource = resource;
            }

            /// <summary>
            /// Destroyed deposits are skipped rather than counted as zero.
            /// </summary>
            public int GetAmount() => Deposits.Where(d => d).Sum(d => d.GetResourceAmount(Resource));

            /// <summary>
            /// The amount in the deposits the fog doesn't hide.
            /// </summary>
            public int GetAmountVisibleOnly() => Deposits.Where(d => d && d.GetStructureInstance()
                                                                 && d.GetStructureInstance().Visibility != PCTerrainGridTileVisibilityController.Visibility.Hidden)
                .Sum(d => d.GetResourceAmount(Resource));
        }

        [Inject] private PCDepositGroupManager Manager;
        [Inject] private PCScavengeRequestsManager ScavengeRequestsManager;
        [InjectOptional] private PCTelemetryManager TelemetryManager;

        /// <summary>
        /// One scavenge request is kept for each deposit building; a removed building loses every
        /// request mapped to it.
        /// </summary>
        private readonly Dictionary<PCLogisticRequest, PCBuildingInstance> DepositsByRequests = new Dictionary<PCLogisticRequest, PCBuildingInstance>();
        private bool Disposed;
        /// <summary>
        /// The slot and worker counts are cached so their events fire only when a value changes.
        /// </summary>
        private int _TotalSlotsCount;
        private int _CurrentWorkersCount;

        public AreaData SelectedArea { get; private set; }
        public List<PCBuildingInstance> SelectedBuildings { get; } = new List<PCBuildingInstance>();
        public List<ResourceData> Resources { get; private set; } = new List<ResourceData>();
        public bool IsSelectable { get; private set; }
        public bool IsDerelictsAllowed { get; private set; }
        public bool IsHighlighted { get; private set; }
        public PCLogisticPriority LogisticPriority { get; private set; }
        public PCStructureStatesManager StatesManager { get; private set; }

        /// <summary>
        /// The deposits the area's carriers are working at.
        /// </summary>
        public IEnumerable<PCResourceDepositInstance> DepositInstances => SelectedBuildings.Where(b => b && b.GetStructureInstance())
            .Select(b => b.GetStructureInstance().GetResourceDepositInstance()).Where(d => d);

        /// <summary>
        /// A building counts as covered while one of its requests has a carrier assigned; a
        /// building is listed once.
        /// </summary>
        public IEnumerable<PCBuildingInstance> CoveredBuildings => DepositsByRequests.Where(p => p.Key && p.Key.Executor).Select(p => p.Value).Distinct();

        public int TotalSlotsCount => _TotalSlotsCount;
        public int CurrentWorkersCount => _CurrentWorkersCount;

        public event Action<IDepositGroup> EventGroupDisposed;
        public event Action<IDepositGroup> EventDepositDisposed;
        public event Action<IDepositGroup, PCBuildingInstance> EventBuildingAdded;
        public event Action<IDepositGroup, PCBuildingInstance> EventBuildingRemoved;
        public event Action<PCDepositGroup> EventWorkersCountChanged;
        public event Action<PCDepositGroup> EventCurrentWorkersCountChanged;
        public event Action<bool> EventHighlightChangedOfSelectedBuildingInDepositGroupRange;

        #region Finding deposits

        /// <summary>
        /// The cast gives null when the current manager instance is of another type, and
        /// GetSelectedData then finds nothing.
        /// </summary>
        private static PCDepositGroupManager GroupManager => PCManagerWithState<PCDepositGroupManagerState>.Instance as PCDepositGroupManager;

        /// <summary>
        /// The deposits in the area from <paramref name="tile1"/> to <paramref name="tile2"/>
        /// grown by <paramref name="circleRange"/> and their resources; derelicts count with
        /// <paramref name="includeDerelicts"/>, deposits under the fog with
        /// <paramref name="includeHidden"/>. Empty and locked deposits don't count.
        /// </summary>
        public static void GetSelectedData(PCTerrainGridTile tile1, PCTerrainGridTile tile2, int circleRange, PCTerrainGridController grid,
            out List<PCBuildingInstance> buildings, out List<ResourceData> resources, bool includeDerelicts, bool includeHidden)
        {
            // Both outputs are never null; they stay empty when the tile, grid, manager or
            // building manager is missing.
            buildings = new List<PCBuildingInstance>();
            resources = new List<ResourceData>();
            var manager = GroupManager;
            if (tile1 == null || !grid || !manager || !manager.BuildingManager)
            {
                return;
            }
            var tiles = new List<PCTerrainGridTile>();
            grid.GetAreaTiles(ref tiles, tile1, tile2, circleRange, false, true, true, true, true);
            var area = new HashSet<PCTerrainGridTile>(tiles);
            foreach (var building in manager.BuildingManager.GetState().CreatedStructures.BuildingInstances)
            {
                var structure = building ? building.GetStructureInstance() : null;
                var deposit = structure ? structure.GetResourceDepositInstance() : null;
                // A building counts when any one of its occupied tiles lies in the area, even if
                // the rest lie outside.
                if (!deposit || !deposit.CanCreateNewDepositGroup() || !structure.OccupiedTiles.Any(area.Contains)
                    || (!includeDerelicts && structure.IsDerelict())
                    || (!includeHidden && structure.Visibility == PCTerrainGridTileVisibilityController.Visibility.Hidden))
                {
                    continue;
                }
                buildings.Add(building);
            }
            // Resources are built only from the buildings kept, so a skipped deposit adds no
            // resource.
            resources = SetResources(buildings.Select(b => b.GetStructureInstance().GetResourceDepositInstance()).ToList(), resources);
        }

        /// <summary>
        /// Fills the list with one entry for each resource of the deposits.
        /// </summary>
        public static List<ResourceData> SetResources(List<PCResourceDepositInstance> deposits, List<ResourceData> resources)
        {
            resources = resources ?? new List<ResourceData>();
            // Destroyed deposits are skipped. A resource with no amount left makes no entry.
            foreach (var deposit in deposits.Where(d => d))
            {
                foreach (var resource in deposit.ResourceDepositsCollection.ValueByResource.Where(p => p.Value > 0).Select(p => p.Key))
                {
                    // Each resource gets one entry however many deposits hold it. If deposit A
                    // holds wood 5 and stone 0 and deposit B holds wood 2, there is one entry,
                    // wood with deposits A and B.
                    var data = resources.FirstOrDefault(r => r.Resource == resource);
                    if (data == null)
                    {
                        resources.Add(data = new ResourceData(resource));
                    }
                    if (!data.Deposits.Contains(deposit))
                    {
                        data.Deposits.Add(deposit);
                    }
                }
            }
            return resources;
        }

        #endregion

        #region Life

        /// <summary>
        /// Sets the area up over the deposits found in it. When an area over the same deposits
        /// exists already, that one is returned and this one is dropped.
        /// </summary>
        public PCDepositGroup Initialize(PCTerrainGridTile tile1, PCTerrainGridTile tile2, int circleRange, bool isSelectable, bool isDerelictsAllowed)
        {
            GetSelectedData(tile1, tile2, circleRange, PCTerrainGridController.Instance, out var buildings, out var resources, isDerelictsAllowed, false);
            // The match ignores tiles and order: same radius and the same set of buildings, so two
            // areas drawn differently over the same deposits count as one. Callers must use the
            // returned group.
            var existing = Manager.Groups.OfType<PCDepositGroup>().FirstOrDefault(g => g && g != this && g.SelectedArea.CircleRange == circleRange
                                                                                    && g.SelectedBuildings.Count == buildings.Count && buildings.All(g.SelectedBuildings.Contains));
            if (existing)
            {
                Destroy(this);
                return existing;
            }
            IsSelectable = isSelectable;
            IsDerelictsAllowed = isDerelictsAllowed;
            StatesManager = PCStructureStatesManager.Create(null);
            // Without a logistic manager the priority defaults to 1, with a maximum of 3.
            LogisticPriority = PCLogisticPriority.Create(typeof(PCDepositGroup), Manager.LogisticManager ? Manager.LogisticManager.DefaultPriority : 1,
                Manager.LogisticManager ? Manager.LogisticManager.MaxPriority : 3);
            // The priority is set before SetArea so that the requests it creates are made under
            // it.
            Priority = LogisticPriority;
            SetArea(tile1, tile2, circleRange, buildings, resources);
            ScavengeRequestsManager.RegisterProvider(this);
            if (Manager.LogisticManager)
            {
                // This count goes up once here and down once in Dispose, which the Disposed flag
                // makes run only once.
                Manager.LogisticManager.GetState().ChangeLogisticActionsCount(1);
            }
            Manager.GetState().AddGroup(this);
            // When no deposits were found, Refresh disposes the group at once, and this disposed
            // group is still what is returned.
            Refresh();
            return this;
        }

        /// <summary>
        /// Changes the area; deposits leaving it lose their trips, new ones get theirs.
        /// </summary>
        public void ReInitialize(PCTerrainGridTile tile1, PCTerrainGridTile tile2, int circleRange)
        {
            // The derelict setting chosen at creation is kept, and deposits under the fog are
            // never taken.
            GetSelectedData(tile1, tile2, circleRange, PCTerrainGridController.Instance, out var buildings, out var resources, IsDerelictsAllowed, false);
            SetArea(tile1, tile2, circleRange, buildings, resources);
            Refresh();
        }

        private void SetArea(PCTerrainGridTile tile1, PCTerrainGridTile tile2, int circleRange, List<PCBuildingInstance> buildings, List<ResourceData> resources)
        {
            SelectedArea = new AreaData(tile1, tile2, circleRange);
            var center = SelectedArea.GetCenterTile();
            // The logistic point is remade only when the centre tile moves, so a resize around the
            // same centre keeps it.
            if (!LogisticPoint || LogisticPoint.Tile != center)
            {
                Initialize(PCLogisticPoint.Create(center), ERequestConstrain.and_worker);
            }
            name = "Scavenge " + center;
            // Buildings that left the area are removed first, cancelling their carriers. Then new
            // buildings each get one fresh request.
            foreach (var removed in SelectedBuildings.Except(buildings).ToList())
            {
                RemoveBuilding(removed);
            }
            foreach (var added in buildings.Except(SelectedBuildings).ToList())
            {
                SelectedBuildings.Add(added);
                DepositsByRequests[AddRequest<PCLogisticRequestScavenge>()] = added;
                EventBuildingAdded?.Invoke(this, added);
            }
            // A resource the player switched off stays off after the area changes, and resources
            // new to the area start on.
            foreach (var data in resources)
            {
                var old = Resources.FirstOrDefault(r => r.Resource == data.Resource);
                data.Active = old?.Active ?? true;
            }
            Resources = resources;
        }

        private void RemoveBuilding(PCBuildingInstance building)
        {
            SelectedBuildings.Remove(building);
            // The matching requests are copied first because the map is changed inside the loop.
            foreach (var request in DepositsByRequests.Where(p => p.Value == building).Select(p => p.Key).ToList())
            {
                DepositsByRequests.Remove(request);
                // A request already destroyed is only dropped from the map. A live one has its
                // carrier cancelled before it is disposed.
                if (request)
                {
                    if (request.Executor)
                    {
                        request.Executor.Cancel();
                    }
                    request.Dispose();
                }
            }
            EventBuildingRemoved?.Invoke(this, building);
        }

        public bool WasDisposed() => Disposed;

        /// <summary>
        /// Ends the area: its trips stop, it is no longer a logistic action.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing, so the logistic count is never lowered twice.
            if (Disposed)
            {
                return;
            }
            Disposed = true;
            // The buildings are copied because RemoveBuilding edits the list while it is walked.
            foreach (var building in SelectedBuildings.ToList())
            {
                RemoveBuilding(building);
            }
            DisposeRequests();
            ScavengeRequestsManager.UnregisterProvider(this);
            if (Manager.LogisticManager)
            {
                Manager.LogisticManager.GetState().ChangeLogisticActionsCount(-1);
            }
            if (LogisticPriority)
            {
                LogisticPriority.Dispose();
            }
            Manager.GetState().RemoveGroup(this);
            // Both events fire only after the group has left the manager's state, and the
            // component is destroyed last.
            EventDepositDisposed?.Invoke(this);
            EventGroupDisposed?.Invoke(this);
            Destroy(this);
        }

        public void CallScavengeEventInTelemetry()
        {
            // No event is sent when the telemetry manager was not injected or the event name is
            // empty.
            if (TelemetryManager && !string.IsNullOrEmpty(Manager.ScavengeTelemetryEventName))
            {
                TelemetryManager.TrySetEvent(Manager.ScavengeTelemetryEventName, new Dictionary<string, object>
                {
                    ["deposits"] = SelectedBuildings.Count,
                    ["range"] = SelectedArea.CircleRange
                });
            }
        }

        #endregion

        #region Work

        /// <summary>
        /// A carrier reached one of the deposits: it takes what a trip brings of each resource
        /// gathered, into the stock.
        /// </summary>
        public override int ExecuteRequest(PCLogisticRequest request, int amount)
        {
            int gathered = 0;
            // An unknown request or a destroyed building gives no deposit, and the base is then
            // told that nothing was gathered.
            var deposit = DepositsByRequests.TryGetValue(request, out var building) && building && building.GetStructureInstance()
                ? building.GetStructureInstance().GetResourceDepositInstance()
                : null;
            if (deposit)
            {
                var taken = new ValueByResourceData();
                // Each active resource held by this deposit is extracted once per trip. With a
                // trip amount of 10, where wood gives back 10 and stone 4, gathered is 14.
                foreach (var data in Resources.Where(r => r.Active && r.Deposits.Contains(deposit)))
                {
                    int extracted = deposit.Extract(data.Resource, Manager.ScavengeAmountPerTrip);
                    if (extracted > 0)
                    {
                        taken[data.Resource] = extracted;
                        gathered += extracted;
                    }
                }
                // The stock gets the resources only when something was taken and a resource
                // manager exists.
                if (taken.Count > 0 && Manager.BuildingManager && Manager.BuildingManager.ResourceManager)
                {
                    Manager.BuildingManager.ResourceManager.ReturnResources(taken);
                }
            }
            // The base gets the gathered total in place of the amount passed in.
            return base.ExecuteRequest(request, gathered);
        }

        /// <summary>
        /// A trip is made again while its deposit holds some resource gathered.
        /// </summary>
        public override bool IsRequestRepeatable(PCLogisticRequest request)
        {
            if (!DepositsByRequests.TryGetValue(request, out var building) || !building || !building.GetStructureInstance())
            {
                return false;
            }
            var deposit = building.GetStructureInstance().GetResourceDepositInstance();
            // Resources switched off don't keep trips going, even when the deposit still holds
            // them.
            return deposit && Resources.Any(r => r.Active && r.Deposits.Contains(deposit) && deposit.GetResourceAmount(r.Resource) > 0);
        }

        /// <summary>
        /// Works out the workers and the warnings again, and drops the deposits run out.
        /// </summary>
        public void Refresh()
        {
            // Destroyed buildings, buildings without a deposit and empty deposits are all dropped
            // here.
            foreach (var building in SelectedBuildings.Where(b => !b || !b.GetStructureInstance() || !b.GetStructureInstance().GetResourceDepositInstance()
                                                                   || b.GetStructureInstance().GetResourceDepositInstance().IsEmpty()).ToList())
            {
                RemoveBuilding(building);
            }
            if (SelectedBuildings.Count == 0)
            {
                Dispose();
                return;
            }
            // The slot total comes from the receivers that can reach the area's centre tile.
            var receivers = ScavengeRequestsManager.GetAvailableReceiversForTile(LogisticPoint.Tile, false, true);
            int total = receivers.Where(r => r.RelatedWorkforce).Sum(r => r.RelatedWorkforce.GetWorkforceSlots());
            // A worker counts for each request that has a carrier.
            int current = Requests.Count(r => r && r.Executor);
            StatesManager.SetState(PCStructureStateData.StructureState.NotInStorageRange, receivers.Count == 0);
            // The two warnings never show together: with no receivers only the storage warning is
            // set, and the workers warning needs receivers that all lack workers.
            StatesManager.SetState(PCStructureStateData.StructureState.NoWorkers, receivers.Count > 0 && !receivers.Any(r => r.HasWorkers));
            if (total != _TotalSlotsCount)
            {
                _TotalSlotsCount = total;
                EventWorkersCountChanged?.Invoke(this);
            }
            if (current != _CurrentWorkersCount)
            {
                _CurrentWorkersCount = current;
                EventCurrentWorkersCountChanged?.Invoke(this);
            }
        }

        public IReadOnlyCollection<PCStructureStateData.StructureState> GetCurrentStates() => StatesManager.CurrentStates;

        public void SetHighlighted(bool highlighted)
        {
            // The buildings and listeners are told only when the state actually changes.
            if (IsHighlighted == highlighted)
            {
                return;
            }
            IsHighlighted = highlighted;
            foreach (var building in SelectedBuildings.Where(b => b))
            {
                building.OnDepositGroupHighlightChanged(highlighted);
            }
            EventHighlightChangedOfSelectedBuildingInDepositGroupRange?.Invoke(highlighted);
        }

        #endregion
    }
}
