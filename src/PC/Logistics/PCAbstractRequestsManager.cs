using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC.Logistics
{
    /// <summary>
    /// The providers of one kind of request (resources, scavenging, exploration, events,
    /// constructions) and the receivers that take them: which receivers reach a place, which
    /// requests a receiver reaches, the next request for a receiver, and the paths between them.
    /// </summary>
    public abstract class PCAbstractRequestsManager
    {
        /// <summary>
        /// The paths from each receiver to the providers' points it serves, worked out once.
        /// </summary>
        public class LogisticPathCache
        {
            /// <summary>
            /// The paths of one receiver, by the point they lead to.
            /// </summary>
            public class ReceiverPaths
            {
                public Dictionary<PCLogisticPoint, PCLogisticPath> Costs { get; } = new Dictionary<PCLogisticPoint, PCLogisticPath>();
            }

            public Dictionary<PCLogisticRequestReceiver, ReceiverPaths> GetWarehouses { get; } = new Dictionary<PCLogisticRequestReceiver, ReceiverPaths>();
        }

        [Inject] protected PCLogisticManager LogisticManager;

        private readonly List<PCLogisticRequestProvider> Providers = new List<PCLogisticRequestProvider>();

        public LogisticPathCache PathCache { get; } = new LogisticPathCache();

        public IReadOnlyList<PCLogisticRequestProvider> GetProviders => Providers;

        public IEnumerable<PCLogisticRequestReceiver> Receivers => LogisticManager.GetState().Receivers.Where(r => r);

        public void RegisterProvider(PCLogisticRequestProvider provider)
        {
            if (provider && !Providers.Contains(provider))
            {
                Providers.Add(provider);
                LogisticManager.GetState().RaiseProviderAdded(provider);
            }
        }

        public void UnregisterProvider(PCLogisticRequestProvider provider)
        {
            if (Providers.Remove(provider))
            {
                foreach (var paths in PathCache.GetWarehouses.Values)
                {
                    if (provider.LogisticPoint && paths.Costs.TryGetValue(provider.LogisticPoint, out var path))
                    {
                        paths.Costs.Remove(provider.LogisticPoint);
                        path.Dispose();
                    }
                }
                LogisticManager.GetState().RaiseProviderRemoved(provider);
            }
        }

        /// <summary>
        /// The requests of the providers not yet taken by a carrier.
        /// </summary>
        public IEnumerable<PCLogisticRequest> GetWaitingRequests() =>
            Providers.Where(p => p).SelectMany(p => p.Requests).Where(r => r && !r.WasDisposed && !r.Executor);

        /// <summary>
        /// Whether the requests of this kind may be made on land no district reaches.
        /// </summary>
        public virtual bool IgnoreTerrainRestrictions => false;

        /// <summary>
        /// The receivers reaching the tile that meet the constraint, closest first: only those of
        /// the tile's district with <paramref name="requireSameCluster"/>, workers or not with
        /// <paramref name="ignoreWorkers"/>.
        /// </summary>
        public List<PCLogisticRequestReceiver> GetAvailableReceiversForTile(PCTerrainGridTile tile, bool requireSameCluster = false, bool ignoreWorkers = false,
            ERequestConstrain constrain = ERequestConstrain.Global)
        {
            if (tile == null)
            {
                return new List<PCLogisticRequestReceiver>();
            }
            var position = tile.GetLogisticPosition();
            var cluster = requireSameCluster ? tile.GetClusterOnTile() : null;
            return Receivers
                .Where(r => r.LogisticPoint && Vector2Int.Distance(r.LogisticPoint.TilePosIndex, position) <= r.Range)
                .Where(r => !requireSameCluster || (cluster && cluster.IsInRange(r.LogisticPoint.Tile)))
                .Where(r => ignoreWorkers || r.MeetsConstrain(constrain))
                .OrderBy(r => Vector2Int.Distance(r.LogisticPoint.TilePosIndex, position))
                .ToList();
        }

        public PCLogisticRequestReceiver GetClosestReceiverForLogisticPoint(PCTerrainGridTile tile, bool requireSameCluster = false, bool ignoreWorkers = false,
            ERequestConstrain constrain = ERequestConstrain.Global)
        {
            return GetAvailableReceiversForTile(tile, requireSameCluster, ignoreWorkers, constrain).FirstOrDefault();
        }

        /// <summary>
        /// The receiver that would take the request: the closest in reach that meets it.
        /// </summary>
        public PCLogisticRequestReceiver GetClosestReceiver(PCLogisticRequest request)
        {
            var point = request && request.GetProvider() ? request.GetProvider().LogisticPoint : null;
            return point ? GetClosestReceiverForLogisticPoint(point.Tile, false, false, request.Constrain) : null;
        }

        public IEnumerable<PCLogisticRequest> GetAllRequestInRangeOfReceiver(PCLogisticRequestReceiver receiver)
        {
            return receiver ? Providers.Where(p => p && receiver.IsInRange(p.LogisticPoint)).SelectMany(p => p.Requests) : Enumerable.Empty<PCLogisticRequest>();
        }

        /// <summary>
        /// The waiting request the receiver should take next: in its reach, meeting it, the
        /// highest priority first, then the closest.
        /// </summary>
        public PCLogisticRequest FindRequestFor(PCLogisticRequestReceiver receiver)
        {
            return GetWaitingRequests()
                .Where(r => r.State == ELogisticRequestState.Waiting && receiver.IsInRange(r.GetProvider().LogisticPoint) && receiver.MeetsConstrain(r.Constrain))
                .OrderByDescending(r => r.GetProvider().Priority ? r.GetProvider().Priority.GetPriority() : 0)
                .ThenBy(r => Vector2Int.Distance(r.GetProvider().LogisticPoint.TilePosIndex, receiver.LogisticPoint.TilePosIndex))
                .FirstOrDefault();
        }

        /// <summary>
        /// Locks the waiting requests no receiver can take, and frees those one can again.
        /// </summary>
        public void RefreshRequestsStates()
        {
            foreach (var request in GetWaitingRequests().ToList())
            {
                bool reachable = GetClosestReceiver(request);
                request.SetState(reachable ? ELogisticRequestState.Waiting : ELogisticRequestState.Locked);
            }
        }

        /// <summary>
        /// The path from the receiver to the point, worked out and kept the first time.
        /// </summary>
        public PCLogisticPath GetPath(PCLogisticRequestReceiver receiver, PCLogisticPoint point)
        {
            if (!PathCache.GetWarehouses.TryGetValue(receiver, out var paths))
            {
                PathCache.GetWarehouses[receiver] = paths = new LogisticPathCache.ReceiverPaths();
            }
            if (!paths.Costs.TryGetValue(point, out var path) || !path)
            {
                path = PCLogisticPath.Create(LogisticManager.PathFinding, receiver.LogisticPoint, point);
                paths.Costs[point] = path;
                LogisticManager.GetState().Paths.Add(path);
            }
            if (!path.ExistPathFindingData)
            {
                path.Calculate(null, false);
            }
            return path;
        }
    }
}
