using System;
using PC.Citizens;
using PC.Logistics;

namespace PC
{
    /// <summary>
    /// The part of a storage or camp that takes transport requests: its workforce, the depot's
    /// supplies and the logistics receiver the carriers report to.
    /// </summary>
    public class PCBuildingFunctionModuleRequestHandler : PCBuildingFunctionModuleAbstract
    {
        private PCLogisticRequestReceiver Receiver;

        public PCCitizenWorkforce Workforce { get; private set; }
        public PCResourceSupplyManager SupplyManager { get; private set; }

        public event Action<PCBuildingFunctionModuleRequestHandler> EventExecutorsUpdated;

        public void Initialize(PCCitizenWorkforce workforce, PCResourceSet resources)
        {
            Workforce = workforce;
            SupplyManager = PCResourceSupplyManager.Create(resources);
            if (workforce)
            {
                workforce.EventWorkforceValueChanged += _ => EventExecutorsUpdated?.Invoke(this);
            }
        }

        public PCLogisticRequestReceiver GetLogisticRequestReceiver() => Receiver;

        /// <summary>
        /// The logistics manager gives the handler the receiver its carriers work for.
        /// </summary>
        public void SetLogisticRequestReceiver(PCLogisticRequestReceiver receiver)
        {
            Receiver = receiver;
            EventExecutorsUpdated?.Invoke(this);
        }
    }
}
