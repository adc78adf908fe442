using System;
using System.Collections.Generic;
using VM;

namespace PC.Logistics
{
    /// <summary>
    /// Something at a logistic point that asks for carriers: its requests, what a receiver must
    /// meet to take them, and what happens when one is carried out (the base tells its listeners;
    /// a provider of a kind does its own work).
    /// </summary>
    public class PCLogisticRequestProvider : VMSerializableScriptableObject, ILogisticPoint
    {
        public PCLogisticPoint LogisticPoint { get; protected set; }
        public List<PCLogisticRequest> Requests { get; } = new List<PCLogisticRequest>();

        /// <summary>
        /// What receivers must meet to take this provider's requests.
        /// </summary>
        public ERequestConstrain RequestsConstrains { get; protected set; }

        /// <summary>
        /// The priority the player gave the provider's requests, if any.
        /// </summary>
        public PCLogisticPriority Priority { get; set; }

        public event Action<PCLogisticRequestProvider> EventNonSerializedStateChanged;

        /// <summary>
        /// Raised when a request was carried out, with the amount it moved.
        /// </summary>
        public event Action<PCLogisticRequest, int> EventRequestExecuted;

        public static PCLogisticRequestProvider Create(PCLogisticPoint logisticPoint, ERequestConstrain constrain)
        {
            var provider = CreateInstance<PCLogisticRequestProvider>();
            provider.Initialize(logisticPoint, constrain);
            return provider;
        }

        public void Initialize(PCLogisticPoint logisticPoint, ERequestConstrain constrain)
        {
            LogisticPoint = logisticPoint;
            RequestsConstrains = constrain;
            name = logisticPoint ? "Provider " + logisticPoint.name : "Provider";
        }

        public T AddRequest<T>() where T : PCLogisticRequest
        {
            var request = PCLogisticRequest.Create<T>(this, RequestsConstrains);
            Requests.Add(request);
            NotifyStateChanged();
            return request;
        }

        public void RemoveRequest(PCLogisticRequest request)
        {
            if (Requests.Remove(request))
            {
                NotifyStateChanged();
            }
        }

        public void NotifyStateChanged() => EventNonSerializedStateChanged?.Invoke(this);

        /// <summary>
        /// A carrier carried out one of the requests; returns the amount it moved.
        /// </summary>
        public virtual int ExecuteRequest(PCLogisticRequest request, int amount)
        {
            EventRequestExecuted?.Invoke(request, amount);
            return amount;
        }

        /// <summary>
        /// Whether the request stays after being carried out (more is left to carry).
        /// </summary>
        public virtual bool IsRequestRepeatable(PCLogisticRequest request) => false;

        /// <summary>
        /// Ends the provider with its requests.
        /// </summary>
        public void DisposeRequests()
        {
            foreach (var request in Requests.ToArray())
            {
                request.Dispose();
            }
        }
    }
}
