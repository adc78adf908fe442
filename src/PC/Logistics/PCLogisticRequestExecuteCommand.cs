using System;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// One trip of a carrier for a request: there along the path and back, a logistic distance of
    /// twice the path's value. The request is carried out on arrival; the trip ends back at the
    /// receiver.
    /// </summary>
    public class PCLogisticRequestExecuteCommand : ScriptableObject
    {
        private PCLogisticRequest Request;

        public int Distance { get; private set; }
        public int TraveledDistance { get; private set; }
        public bool IsArrived { get; private set; }
        public bool IsFinished { get; private set; }

        /// <summary>
        /// What was carried out on arrival.
        /// </summary>
        public int DeliveredAmount { get; private set; }

        public event Action<int, int> OnProgressEvent;
        public event Action<int> OnCompletedEvent;
        public event Action OnCanceledEvent;

        public static PCLogisticRequestExecuteCommand Create(PCLogisticRequest request, int pathValue)
        {
            var command = CreateInstance<PCLogisticRequestExecuteCommand>();
            command.name = "Execute " + request.name;
            command.Request = request;
            command.Distance = Mathf.Max(2, pathValue * 2);
            return command;
        }

        public PCLogisticRequest GetRequest() => Request;

        /// <summary>
        /// The resource the request of this trip is about; null when it is about none.
        /// </summary>
        public PCResource ResourceFromOriginalRequest => (Request as PCLogisticRequestResource)?.Resource;

        /// <summary>
        /// Walks the given distance; returns true when the carrier arrives at the provider this
        /// step.
        /// </summary>
        public bool Advance(int distance)
        {
            if (IsFinished)
            {
                return false;
            }
            TraveledDistance = Mathf.Min(Distance, TraveledDistance + Mathf.Max(1, distance));
            OnProgressEvent?.Invoke(TraveledDistance, Distance);
            if (!IsArrived && TraveledDistance * 2 >= Distance)
            {
                IsArrived = true;
                return true;
            }
            return false;
        }

        public void SetDelivered(int amount) => DeliveredAmount = amount;

        public void Complete()
        {
            IsFinished = true;
            OnCompletedEvent?.Invoke(DeliveredAmount);
        }

        public void Cancel()
        {
            if (!IsFinished)
            {
                IsFinished = true;
                OnCanceledEvent?.Invoke();
            }
        }
    }
}
