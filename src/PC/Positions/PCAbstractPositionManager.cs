using System;
using PC.Logistics;
using PC.TerrainGrid;
using UnityEngine;

namespace PC.Positions
{
    /// <summary>
    /// Where something that moves on the grid is: the tile it last entered and the move it makes
    /// now, with an event when a new move starts.
    /// </summary>
    public abstract class PCAbstractPositionManager
    {
        public PCTerrainGridTile LastEnteredTile { get; private set; }
        public Vector2Int TilePosIndex { get; private set; }
        public PCAbstractPositionChangeCommand PositionChangeCommand { get; private set; }

        /// <summary>
        /// The logistic point reached by the last move, while no other move has started.
        /// </summary>
        public PCLogisticPoint LogisticPoint { get; private set; }
        public bool AtLogisticPoint => LogisticPoint != null;

        public event Action<PCAbstractPositionChangeOrder> EventNonSerializedStartingPositionChange;

        public bool IsChangingPosition() => PositionChangeCommand && PositionChangeCommand.IsRunning;

        public PCStructureInstance TryGetStructureInstanceUnder() =>
            LastEnteredTile != null && LastEnteredTile.TryGetStructure(out var structure) ? structure : null;

        public void SetTile(PCTerrainGridTile tile)
        {
            LastEnteredTile = tile;
            TilePosIndex = tile.GetLogisticPosition();
        }

        /// <summary>
        /// Makes the command the current move, ending the one before.
        /// </summary>
        protected void BeginPositionChange(PCAbstractPositionChangeCommand command)
        {
            if (PositionChangeCommand && PositionChangeCommand != command)
            {
                PositionChangeCommand.Dispose();
            }
            PositionChangeCommand = command;
            LogisticPoint = null;
            command.EventCompleted += () =>
            {
                if (PositionChangeCommand == command)
                {
                    LogisticPoint = command.Order ? command.Order.LogisticPointDestination : null;
                }
            };
            EventNonSerializedStartingPositionChange?.Invoke(command.Order);
        }

        public void CancelPositionChange()
        {
            if (PositionChangeCommand)
            {
                PositionChangeCommand.Cancel();
            }
        }

        public void Tick()
        {
            if (PositionChangeCommand)
            {
                PositionChangeCommand.Tick();
            }
        }
    }
}
