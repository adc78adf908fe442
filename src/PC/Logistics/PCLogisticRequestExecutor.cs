using System;
using System.Collections.Generic;
using PC.Citizens;
using PC.Positions;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// A carrier: a worker of a receiver, who takes one request at a time, walks to its provider
    /// along the path and back, and carries it out on arrival.
    /// </summary>
    public class PCLogisticRequestExecutor : ScriptableObject
    {
        public enum EAnimationType
        {
            deafult,
            resource,
            WorkingOnKnees
        }

        private PCLogisticManager LogisticManager;

        public PCCitizen Citizen { get; private set; }
        public PCLogisticRequestReceiver ExecutorBase { get; private set; }
        public PCLogisticRequestExecuteCommand RequestExecuteCommand { get; private set; }

        /// <summary>
        /// Whether the last request taken was carried out to the end.
        /// </summary>
        public bool WasRequestCompleted { get; private set; }

        public event Action<PCLogisticRequestExecutor> EventRequestAdded;
        public event Action<PCLogisticRequestExecutor> EventRequestProgressed;
        public event Action<PCLogisticRequestExecutor> EventRequestCompleted;
        public event Action<PCLogisticRequestExecutor> EventRequestCanceled;

        public static PCLogisticRequestExecutor Create(PCLogisticManager logisticManager, PCLogisticRequestReceiver receiver, PCCitizen citizen)
        {
            var executor = CreateInstance<PCLogisticRequestExecutor>();
            executor.LogisticManager = logisticManager;
            executor.ExecutorBase = receiver;
            executor.Citizen = citizen;
            executor.name = citizen ? "Executor " + citizen.name : "Executor";
            return executor;
        }

        /// <summary>
        /// How the carrier looks at work, from the request it carries out: an explorer looking
        /// for resources shoots a flare, a scavenger works on its knees, a carrier just carries.
        /// </summary>
        public EAnimationType AnimationType
        {
            get
            {
                var request = RequestExecuteCommand ? RequestExecuteCommand.GetRequest() : null;
                return request is PCLogisticRequestExplore ? EAnimationType.resource
                    : request is PCLogisticRequestScavenge ? EAnimationType.WorkingOnKnees
                    : EAnimationType.deafult;
            }
        }

        public bool IsExecutingRequest() => RequestExecuteCommand && !RequestExecuteCommand.IsFinished;

        public int GetExecutedRequestDistance() => RequestExecuteCommand ? RequestExecuteCommand.Distance : 0;

        public int GetExecutedRequestTraveledDistance() => RequestExecuteCommand ? RequestExecuteCommand.TraveledDistance : 0;

        /// <summary>
        /// What the carrier is doing for the request, in the current language.
        /// </summary>
        public string GetRequestDescription(PCLogisticRequest request)
        {
            if (!request || LogisticManager == null || !LogisticManager.RequestDescriptionKeys.TryGetValue(request.GetType().Name, out string key))
            {
                return string.Empty;
            }
            var parameters = new Dictionary<string, string>();
            if (request is PCLogisticRequestResource resourceRequest && resourceRequest.Resource)
            {
                parameters["AMOUNT"] = resourceRequest.ExecutingAmount.ToString();
                parameters["RESOURCE"] = resourceRequest.Resource.name;
            }
            return key.GetTranslationFromId(parameters) ?? key;
        }

        /// <summary>
        /// Takes the request and sets off along the path; the citizen walks it, and back.
        /// </summary>
        public void Execute(PCLogisticRequest request, PCLogisticPath path)
        {
            WasRequestCompleted = false;
            RequestExecuteCommand = PCLogisticRequestExecuteCommand.Create(request, path ? path.GetLogisticValue() : 0);
            request.Assign(this, path);
            request.OnExecutionStarted();
            EventRequestAdded?.Invoke(this);
            if (Citizen && Citizen.PositionManager != null && path && path.GetDestination())
            {
                var order = PCCitizenPositionChangeOrder.Create(Citizen, path.GetDestination(), path.GetDestination().TilePosIndex, RequestExecuteCommand);
                var move = Citizen.PositionManager.ChangePosition(order);
                move.EventCompleted += () => WalkBack(path.GetDestination());
                move.Start(path, path.GetPathGridTiles(), path.GetLogisticValue(), LogisticManager.LogisticPointsPerTick);
            }
        }

        /// <summary>
        /// Walks one tick of the trip: the request is carried out on arrival, the trip ends back
        /// at the receiver. Returns true when the trip ended.
        /// </summary>
        public bool Tick(int distance)
        {
            if (!IsExecutingRequest())
            {
                return false;
            }
            var request = RequestExecuteCommand.GetRequest();
            if (!request || request.WasDisposed)
            {
                Cancel();
                return true;
            }
            if (RequestExecuteCommand.Advance(distance))
            {
                RequestExecuteCommand.SetDelivered(request.Execute(this));
            }
            EventRequestProgressed?.Invoke(this);
            if (RequestExecuteCommand.TraveledDistance < RequestExecuteCommand.Distance)
            {
                return false;
            }
            WasRequestCompleted = true;
            RequestExecuteCommand.Complete();
            if (request.IsRepeatable)
            {
                request.Unassign();
            }
            else
            {
                request.SetState(ELogisticRequestState.Completed);
                request.Dispose();
            }
            EventRequestCompleted?.Invoke(this);
            return true;
        }

        /// <summary>
        /// The carrier sets off from where it is back to its receiver.
        /// </summary>
        private void WalkBack(PCLogisticPoint from)
        {
            if (!Citizen || Citizen.PositionManager == null || !from || !ExecutorBase || !ExecutorBase.LogisticPoint)
            {
                return;
            }
            var back = PCLogisticPath.Create(LogisticManager.PathFinding, from, ExecutorBase.LogisticPoint);
            back.Calculate(null, false);
            var order = PCCitizenPositionChangeOrder.Create(Citizen, ExecutorBase.LogisticPoint, ExecutorBase.LogisticPoint.TilePosIndex, RequestExecuteCommand);
            Citizen.PositionManager.ChangePosition(order).Start(back, back.GetPathGridTiles(), back.GetLogisticValue(), LogisticManager.LogisticPointsPerTick);
        }

        /// <summary>
        /// Gives the request up; it waits for another carrier, and the carrier walks back.
        /// </summary>
        public void Cancel()
        {
            if (!RequestExecuteCommand || RequestExecuteCommand.IsFinished)
            {
                return;
            }
            var request = RequestExecuteCommand.GetRequest();
            RequestExecuteCommand.Cancel();
            if (request && !request.WasDisposed)
            {
                request.Unassign();
            }
            if (Citizen && Citizen.PositionManager != null && Citizen.PositionManager.IsChangingPosition())
            {
                Citizen.PositionManager.CancelPositionChange();
                WalkBack(PCLogisticPoint.Create(Citizen.PositionManager.LastEnteredTile));
            }
            EventRequestCanceled?.Invoke(this);
        }
    }
}
