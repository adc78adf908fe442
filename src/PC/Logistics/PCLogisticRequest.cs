using System;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// A job for a carrier at a provider's logistic point: waiting until an executor of a
    /// receiver takes it, carried along its path, then done (and disposed) or cancelled.
    /// </summary>
    public class PCLogisticRequest : ScriptableObject
    {
        private PCLogisticRequestProvider Provider;

        /// <summary>
        /// Raised for every request made.
        /// </summary>
        public static event Action<PCLogisticRequest> EventRequestCreated;

        public event Action<PCLogisticRequest> EventRequestDisposed;
        public event Action<PCLogisticRequest> EventStateChanged;
        public event Action EventNonSerializedProviderSet;

        public ELogisticRequestState State { get; private set; } = ELogisticRequestState.Waiting;
        public PCLogisticRequestExecutor Executor { get; private set; }
        public PCLogisticPath LogisticPath { get; private set; }

        /// <summary>
        /// What the receiver taking the request must meet.
        /// </summary>
        public ERequestConstrain Constrain { get; private set; }

        public bool WasDisposed { get; private set; }

        public static T Create<T>(PCLogisticRequestProvider provider, ERequestConstrain constrain) where T : PCLogisticRequest
        {
            var request = CreateInstance<T>();
            request.name = typeof(T).Name;
            request.Constrain = constrain;
            EventRequestCreated?.Invoke(request);
            request.SetProvider(provider);
            return request;
        }

        public PCLogisticRequestProvider GetProvider() => Provider;

        public void SetProvider(PCLogisticRequestProvider provider)
        {
            Provider = provider;
            EventNonSerializedProviderSet?.Invoke();
        }

        /// <summary>
        /// Whether the provider stands within the range (in tiles) of the receiver.
        /// </summary>
        public bool IsInRangeWithReceiver(PCLogisticRequestReceiver receiver, float range)
        {
            return receiver && Provider && Provider.LogisticPoint && receiver.LogisticPoint
                   && Vector2Int.Distance(Provider.LogisticPoint.TilePosIndex, receiver.LogisticPoint.TilePosIndex) <= range;
        }

        public void SetState(ELogisticRequestState state)
        {
            if (State != state)
            {
                State = state;
                EventStateChanged?.Invoke(this);
                if (Provider)
                {
                    Provider.NotifyStateChanged();
                }
            }
        }

        /// <summary>
        /// An executor takes the request along the path.
        /// </summary>
        public void Assign(PCLogisticRequestExecutor executor, PCLogisticPath path)
        {
            Executor = executor;
            LogisticPath = path;
            SetState(ELogisticRequestState.Executing);
        }

        /// <summary>
        /// The executor gave the request up; it waits for another.
        /// </summary>
        public void Unassign()
        {
            Executor = null;
            LogisticPath = null;
            if (!WasDisposed)
            {
                SetState(ELogisticRequestState.Waiting);
            }
        }

        /// <summary>
        /// The carrier reached the provider: the request does its work and says how much it
        /// delivered.
        /// </summary>
        public virtual int Execute(PCLogisticRequestExecutor executor) => Provider ? Provider.ExecuteRequest(this, 0) : 0;

        /// <summary>
        /// The carrier set off: how much it carries for the request.
        /// </summary>
        public virtual void OnExecutionStarted()
        {
        }

        /// <summary>
        /// Whether the request stays with its provider after being carried out once.
        /// </summary>
        public virtual bool IsRepeatable => false;

        /// <summary>
        /// Ends the request: the provider lets it go and listeners hear of it.
        /// </summary>
        public void Dispose()
        {
            if (WasDisposed)
            {
                return;
            }
            WasDisposed = true;
            SetState(ELogisticRequestState.Canceled);
            if (Provider)
            {
                Provider.RemoveRequest(this);
            }
            EventRequestDisposed?.Invoke(this);
            Destroy(this);
        }
    }
}
