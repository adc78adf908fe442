using System;
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC.Logistics
{
    /// <summary>
    /// A flag the player sets on a tile to send a carrier to explore it: it waits as a logistic
    /// action until a carrier reaches it, which clears the fog around it, and is then gone.
    /// </summary>
    public class PCLogisticExplorationPoint : PCLogisticPoint
    {
        [Inject] private PCExploreRequestsManager ExploreRequestsManager;
        [Inject] private PCLogisticManager LogisticManager;

        private PCLogisticRequestProvider Provider;
        private bool Destroyed;

        public event Action<PCLogisticExplorationPoint> EventDestroyed;

        /// <summary>
        /// Whether the player may still take the flag back: no carrier is on the way.
        /// </summary>
        public bool CanBeCanceled => Provider && Provider.Requests.TrueForAll(r => !r.Executor);

        /// <summary>
        /// Sets the flag on the tile and asks for a carrier.
        /// </summary>
        public void Initialize(Vector2Int tilePosition)
        {
            Tile = PCTerrainGridController.Instance ? PCTerrainGridController.Instance.GetTile(tilePosition) : null;
            name = "Exploration " + tilePosition;
            Provider = PCLogisticRequestProvider.Create(this, ERequestConstrain.and_worker);
            Provider.AddRequest<PCLogisticRequestExplore>();
            ExploreRequestsManager.RegisterExplorationPoint(this, Provider);
        }

        /// <summary>
        /// A carrier reached the flag: the fog clears around it and the flag is done.
        /// </summary>
        public void Explore()
        {
            PCTerrainGridTileVisibilityController.RegisterVisibilityObserver(LogisticManager.ExplorationRange, TilePosIndex, null, null);
            if (PCTerrainGridController.Instance)
            {
                PCTerrainGridController.Instance.RequestExplorationFlare(this);
            }
            Remove();
        }

        public void Cancel()
        {
            if (CanBeCanceled)
            {
                Provider.DisposeRequests();
                Remove();
            }
        }

        private void Remove()
        {
            if (Destroyed)
            {
                return;
            }
            Destroyed = true;
            ExploreRequestsManager.UnregisterExplorationPoint(this, Provider);
            EventDestroyed?.Invoke(this);
            Destroy(this);
        }
    }
}
