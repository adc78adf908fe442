/*
 * Keeps one executor for each pair of logistic receiver and working citizen, and on every logistic
 * tick moves busy executors along and gives idle ones a request. Zenject fills the request
 * managers, then the injected method registers for ticks and hooks game start. At game start the
 * list is rebuilt from the receivers in the logistic state, and from then on it follows receivers
 * and their workforces through their events. Each tick first refreshes every request manager, then
 * steps the executors, raising completed or canceled when a trip ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using Zenject;

namespace PC.Logistics
{
    /// <summary>
    /// The carriers: one for each worker of each receiver. Each logistic tick an idle carrier
    /// takes the next request its receiver reaches (of any kind) and carriers on a trip walk on.
    /// </summary>
    public class PCExecutorsManager : ITimeClient
    {
        [Inject] private PCLogisticManager LogisticManager;
        [Inject] private PCResourceRequestManager ResourceRequestManager;
        [Inject] private PCConstructionsRequestsManager ConstructionsRequestsManager;
        [Inject] private PCScavengeRequestsManager ScavengeRequestsManager;
        [Inject] private PCExploreRequestsManager ExploreRequestsManager;
        [Inject] private PCEventRequestsManager EventRequestsManager;

        private readonly List<PCLogisticRequestExecutor> ExecutorsList = new List<PCLogisticRequestExecutor>();

        public IReadOnlyList<PCLogisticRequestExecutor> Executors => ExecutorsList;

        public event Action<PCLogisticRequestExecutor> EventExecutorRequestCompleted;
        public event Action<PCLogisticRequestExecutor> EventExecutorRequestCanceled;

        [Inject]
        private void RegisterForTicks(ITimeManager timeManager, IGameManager gameManager)
        {
            // Zenject fills injected fields before it calls inject methods, so LogisticManager is
            // already set when its tick rate is read here.
            timeManager.RegisterClient(this, LogisticManager.TicksPerLogisticTick);
            gameManager.EventGameStarting += WatchReceivers;
        }

        /// <summary>
        /// A game set up has a new logistics state: the carriers are those of its receivers.
        /// </summary>
        private void WatchReceivers()
        {
            // Drops the executors of any earlier game before rebuilding them from the state
            // current at game start.
            ExecutorsList.Clear();
            LogisticManager.GetState().EventNonSerializedLogisticRequestReceiverAdded += OnReceiverAdded;
            LogisticManager.GetState().EventNonSerializedLogisticRequestReceiverRemoved += OnReceiverRemoved;
            foreach (var receiver in LogisticManager.GetState().Receivers.ToList())
            {
                OnReceiverAdded(receiver);
            }
        }

        /// <summary>
        /// The order is a priority: idle executors ask event requests first, then explore,
        /// constructions, resource and scavenge requests. A new array is built on each access.
        /// </summary>
        private IEnumerable<PCAbstractRequestsManager> RequestsManagers => new PCAbstractRequestsManager[]
        {
            EventRequestsManager, ExploreRequestsManager, ConstructionsRequestsManager, ResourceRequestManager, ScavengeRequestsManager
        };

        #region Carriers

        private void OnReceiverAdded(PCLogisticRequestReceiver receiver)
        {
            // Receivers with no related workforce get no executors and no worker subscriptions.
            if (receiver.RelatedWorkforce)
            {
                receiver.RelatedWorkforce.EventCitizenAdded += OnWorkerAdded;
                receiver.RelatedWorkforce.EventCitizenRemoved += OnWorkerRemoved;
                foreach (var citizen in receiver.RelatedWorkforce.WorkingCitizens)
                {
                    AddExecutor(receiver, citizen);
                }
            }
        }

        private void OnReceiverRemoved(PCLogisticRequestReceiver receiver)
        {
            if (receiver.RelatedWorkforce)
            {
                receiver.RelatedWorkforce.EventCitizenAdded -= OnWorkerAdded;
                receiver.RelatedWorkforce.EventCitizenRemoved -= OnWorkerRemoved;
            }
            // Removes every executor based on this receiver, whether or not it had a workforce.
            foreach (var executor in ExecutorsList.Where(e => e.ExecutorBase == receiver).ToList())
            {
                RemoveExecutor(executor);
            }
        }

        /// <summary>
        /// Returns null when no receiver in the current state uses that workforce, so a worker
        /// added there creates nothing.
        /// </summary>
        private PCLogisticRequestReceiver ReceiverOf(PCCitizenWorkforce workforce) => LogisticManager.GetState().Receivers.FirstOrDefault(r => r && r.RelatedWorkforce == workforce);

        private void OnWorkerAdded(PCCitizenWorkforce workforce, PCCitizen citizen)
        {
            var receiver = ReceiverOf(workforce);
            if (receiver)
            {
                AddExecutor(receiver, citizen);
            }
        }

        private void OnWorkerRemoved(PCCitizenWorkforce workforce, PCCitizen citizen)
        {
            // Matches both the citizen and the workforce, so the same citizen's executor under
            // another receiver stays.
            foreach (var executor in ExecutorsList.Where(e => e.Citizen == citizen && e.ExecutorBase && e.ExecutorBase.RelatedWorkforce == workforce).ToList())
            {
                RemoveExecutor(executor);
            }
        }

        private void AddExecutor(PCLogisticRequestReceiver receiver, PCCitizen citizen)
        {
            // Guards against duplicates: a worker event for a pair already added by the initial
            // scan makes no second executor.
            if (!ExecutorsList.Any(e => e.ExecutorBase == receiver && e.Citizen == citizen))
            {
                var executor = PCLogisticRequestExecutor.Create(LogisticManager, receiver, citizen);
                ExecutorsList.Add(executor);
                // The executor is listed both here and on its receiver; RemoveExecutor takes it
                // out of both lists.
                receiver.Executors.Add(executor);
            }
        }

        private void RemoveExecutor(PCLogisticRequestExecutor executor)
        {
            // A busy executor is cancelled and reported as canceled before it is dropped, so
            // listeners see the aborted request.
            if (executor.IsExecutingRequest())
            {
                executor.Cancel();
                EventExecutorRequestCanceled?.Invoke(executor);
            }
            ExecutorsList.Remove(executor);
            if (executor.ExecutorBase)
            {
                executor.ExecutorBase.Executors.Remove(executor);
            }
        }

        #endregion

        /// <summary>
        /// Walks the carriers on a trip, then gives idle carriers the next request their
        /// receiver reaches.
        /// </summary>
        public void OnTick(int tickFrequency)
        {
            foreach (var manager in RequestsManagers)
            {
                manager.RefreshRequestsStates();
            }
            // Loops over a copy so the loop survives changes to the list while it runs.
            foreach (var executor in ExecutorsList.ToList())
            {
                if (executor.IsExecutingRequest())
                {
                    // A true result means the trip has ended; WasRequestCompleted then chooses
                    // between the completed event and the canceled event.
                    if (executor.Tick(LogisticManager.LogisticPointsPerTick))
                    {
                        if (executor.WasRequestCompleted)
                        {
                            EventExecutorRequestCompleted?.Invoke(executor);
                        }
                        else
                        {
                            EventExecutorRequestCanceled?.Invoke(executor);
                        }
                    }
                    // An executor that was busy takes no new request this tick, even if its trip
                    // just ended, so it is given work on the next tick at the earliest.
                    continue;
                }
                // Without a base or a logistic point there is nowhere to path from, so the
                // executor stays idle.
                if (!executor.ExecutorBase || !executor.ExecutorBase.LogisticPoint)
                {
                    continue;
                }
                foreach (var manager in RequestsManagers)
                {
                    // The first manager in priority order that has a request wins, and break stops
                    // the search. The path runs from the receiver to the provider's logistic
                    // point.
                    var request = manager.FindRequestFor(executor.ExecutorBase);
                    if (request)
                    {
                        var path = manager.GetPath(executor.ExecutorBase, request.GetProvider().LogisticPoint);
                        executor.Execute(request, path);
                        break;
                    }
                }
            }
        }
    }
}
