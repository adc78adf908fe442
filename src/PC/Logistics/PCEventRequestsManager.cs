using System.Collections.Generic;
using System.Linq;

namespace PC.Logistics
{
    /// <summary>
    /// The requests to go to the places of game events; any receiver may take them, wherever they
    /// are.
    /// </summary>
    public class PCEventRequestsManager : PCAbstractRequestsManager
    {
        /// <summary>
        /// The event requests the receiver would take: those whose closest receiver it is.
        /// </summary>
        public IEnumerable<PCLogisticRequest> GetAllRequestForReceiver(PCLogisticRequestReceiver receiver)
        {
            return receiver ? GetProviders.Where(p => p).SelectMany(p => p.Requests).Where(r => GetClosestReceiver(r) == receiver) : Enumerable.Empty<PCLogisticRequest>();
        }
    }
}
