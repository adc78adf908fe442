using System;
using PC.Logistics;
using UnityEngine;

namespace PC.Positions
{
    /// <summary>
    /// Why something moves: where to and for which logistic request; events when the move for it
    /// starts and when it is completed.
    /// </summary>
    public abstract class PCAbstractPositionChangeOrder : ScriptableObject
    {
        public PCLogisticPoint LogisticPointDestination { get; protected set; }
        public Vector2Int DestinationTilePosIndex { get; protected set; }
        public PCLogisticRequestExecuteCommand LogisticRequestExecuteCommand { get; protected set; }

        public event Action EventStarted;
        public event Action<PCAbstractPositionChangeOrder> EventCompleted;

        protected void SetDestination(PCLogisticPoint destination, Vector2Int destinationTilePosIndex, PCLogisticRequestExecuteCommand requestExecuteCommand)
        {
            LogisticPointDestination = destination;
            DestinationTilePosIndex = destinationTilePosIndex;
            LogisticRequestExecuteCommand = requestExecuteCommand;
        }

        public void RaiseStarted() => EventStarted?.Invoke();

        public void RaiseCompleted() => EventCompleted?.Invoke(this);
    }
}
