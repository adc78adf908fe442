using System.Collections.Generic;
using System;
using PC.Logistics;
using PC.TerrainGrid;
using UnityEngine;

namespace PC.Positions
{
    /// <summary>
    /// A move along a logistic path, run tick by tick at its speed: how far it has gone, the tiles
    /// it enters, and events when it starts, progresses, enters a tile, completes, is canceled
    /// or disposed.
    /// </summary>
    public abstract class PCAbstractPositionChangeCommand : ScriptableObject
    {
        private IReadOnlyList<PCTerrainGridTile> Tiles = Array.Empty<PCTerrainGridTile>();
        private int LogisticDistance;
        private int TraveledLogisticDistance;
        private int Speed = 1;
        private int DelayTicks;

        public PCAbstractPositionChangeOrder Order { get; private set; }
        public PCAbstractPositionManager PositionManager { get; private set; }
        public PCLogisticPath LogisticPath { get; private set; }

        /// <summary>
        /// The last path the command had, kept after the path is cleared at the end.
        /// </summary>
        public PCLogisticPath LastValuableLogisticPath { get; private set; }
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Started, but waiting before it moves.
        /// </summary>
        public bool IsDelayed => IsRunning && DelayTicks > 0;

        public event Action<PCAbstractPositionChangeCommand> EventStarted;

        /// <summary>
        /// Raised with the distance travelled and the whole distance.
        /// </summary>
        public event Action<int, int> EventProgress;
        public event Action<PCTerrainGridTile> EventEnteredNewTile;
        public event Action EventCompleted;
        public event Action EventCanceled;
        public event Action EventDisposed;

        protected void Setup(PCAbstractPositionManager positionManager, PCAbstractPositionChangeOrder order)
        {
            PositionManager = positionManager;
            Order = order;
        }

        public int GetLogisticDistance() => LogisticDistance;

        public int GetTraveledLogisticDistance() => TraveledLogisticDistance;

        public float GetProgress() => LogisticDistance <= 0 ? (IsRunning ? 0f : 1f) : (float)TraveledLogisticDistance / LogisticDistance;

        /// <summary>
        /// Starts the move along the path through the given tiles, over the given distance at the
        /// given speed a tick, after the given delay.
        /// </summary>
        public void Start(PCLogisticPath path, IReadOnlyList<PCTerrainGridTile> tiles, int logisticDistance, int speed, int delayTicks = 0)
        {
            LogisticPath = path;
            LastValuableLogisticPath = path ?? LastValuableLogisticPath;
            Tiles = tiles ?? Array.Empty<PCTerrainGridTile>();
            LogisticDistance = Mathf.Max(0, logisticDistance);
            TraveledLogisticDistance = 0;
            Speed = Mathf.Max(1, speed);
            DelayTicks = Mathf.Max(0, delayTicks);
            IsRunning = true;
            EnterTile(0);
            EventStarted?.Invoke(this);
            Order?.RaiseStarted();
        }

        public void Tick()
        {
            if (!IsRunning)
            {
                return;
            }
            if (DelayTicks > 0)
            {
                DelayTicks--;
                return;
            }
            int previousTile = TileIndex();
            TraveledLogisticDistance = Mathf.Min(LogisticDistance, TraveledLogisticDistance + Speed);
            EventProgress?.Invoke(TraveledLogisticDistance, LogisticDistance);
            if (TileIndex() != previousTile)
            {
                EnterTile(TileIndex());
            }
            if (TraveledLogisticDistance >= LogisticDistance)
            {
                IsRunning = false;
                LogisticPath = null;
                EventCompleted?.Invoke();
                Order?.RaiseCompleted();
            }
        }

        public void Cancel()
        {
            if (IsRunning)
            {
                IsRunning = false;
                LogisticPath = null;
                EventCanceled?.Invoke();
            }
        }

        public void Dispose()
        {
            Cancel();
            EventDisposed?.Invoke();
        }

        private int TileIndex() =>
            Tiles.Count == 0 ? -1 : LogisticDistance <= 0 ? Tiles.Count - 1 : (Tiles.Count - 1) * TraveledLogisticDistance / LogisticDistance;

        private void EnterTile(int index)
        {
            if (index < 0 || index >= Tiles.Count)
            {
                return;
            }
            PositionManager.SetTile(Tiles[index]);
            EventEnteredNewTile?.Invoke(Tiles[index]);
        }
    }
}
