using System;
using System.Collections.Generic;
using PC.Citizens;
using UnityEngine;
using VM;

namespace PC.Logistics
{
    /// <summary>
    /// A place whose workers carry out requests (a storage, a scavengers' camp): its logistic
    /// point, the workforce whose citizens are its carriers, and how far it reaches.
    /// </summary>
    public class PCLogisticRequestReceiver : VMSerializableScriptableObject, ILogisticPoint
    {
        public PCLogisticPoint LogisticPoint { get; private set; }
        public PCCitizenWorkforce RelatedWorkforce { get; private set; }

        /// <summary>
        /// How far (in tiles) the receiver takes requests.
        /// </summary>
        public float Range { get; private set; }

        /// <summary>
        /// The kinds of providers whose requests only carriers of their own workforce take.
        /// </summary>
        public HashSet<ERequestConstrain> WorksOnlyWithDedicatedProviders { get; } = new HashSet<ERequestConstrain>();

        public event Action<PCLogisticRequestReceiver> StateChangedEvent;

        /// <summary>
        /// The receiver's carriers, one for each of its workers.
        /// </summary>
        public List<PCLogisticRequestExecutor> Executors { get; } = new List<PCLogisticRequestExecutor>();

        public List<PCLogisticRequestExecutor> GetExecutors() => Executors;

        public static PCLogisticRequestReceiver Create(PCLogisticPoint logisticPoint, PCCitizenWorkforce workforce, float range)
        {
            var receiver = CreateInstance<PCLogisticRequestReceiver>();
            receiver.LogisticPoint = logisticPoint;
            receiver.RelatedWorkforce = workforce;
            receiver.Range = range;
            receiver.name = logisticPoint ? "Receiver " + logisticPoint.name : "Receiver";
            if (workforce)
            {
                workforce.EventWorkforceValueChanged += receiver.OnWorkforceChanged;
            }
            return receiver;
        }

        public bool HasWorkers => RelatedWorkforce && RelatedWorkforce.GetTotalWorkforceCount() > 0;

        public bool IsInRange(PCLogisticPoint point) =>
            point && LogisticPoint && Vector2Int.Distance(point.TilePosIndex, LogisticPoint.TilePosIndex) <= Range;

        /// <summary>
        /// Whether the receiver meets what a request asks of it: workers, for the kinds that need
        /// them.
        /// </summary>
        public bool MeetsConstrain(ERequestConstrain constrain)
        {
            switch (constrain)
            {
                case ERequestConstrain.Global:
                case ERequestConstrain.Recipient:
                case ERequestConstrain.InFlow:
                    return true;
                default:
                    return HasWorkers;
            }
        }

        private void OnWorkforceChanged(PCCitizenWorkforce workforce) => StateChangedEvent?.Invoke(this);
    }
}
