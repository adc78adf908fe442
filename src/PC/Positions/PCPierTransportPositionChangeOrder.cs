/*
 * Builds the order for a pier transport to carry a group of citizens to a logistic point and tile.
 */
using System.Collections.Generic;
using PC.Citizens;
using PC.Logistics;
using UnityEngine;

namespace PC.Positions
{
    /// <summary>
    /// An order for a pier transport to carry citizens somewhere.
    /// </summary>
    public class PCPierTransportPositionChangeOrder : PCAbstractPositionChangeOrder
    {
        public PCPierTransportInstance PierTransportInstance { get; private set; }
        /// <summary>
        /// The getter-only list is created with the order and never replaced, so it is never null
        /// even before Create fills it.
        /// </summary>
        public List<PCCitizen> TransferredCitizens { get; } = new List<PCCitizen>();

        public static PCPierTransportPositionChangeOrder Create(PCPierTransportInstance pierTransport, IEnumerable<PCCitizen> citizens,
            PCLogisticPoint destination, Vector2Int destinationTilePosIndex)
        {
            var order = CreateInstance<PCPierTransportPositionChangeOrder>();
            order.name = "PierTransport";
            order.PierTransportInstance = pierTransport;
            // The citizens are copied in at creation, so later changes to the caller's sequence do
            // not reach the order.
            order.TransferredCitizens.AddRange(citizens);
            // Pier transport orders are never tied to a logistic request command.
            order.SetDestination(destination, destinationTilePosIndex, null);
            return order;
        }
    }
}
