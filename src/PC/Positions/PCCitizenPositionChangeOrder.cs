/*
 * Builds a position change order that sends one citizen to a logistic point and tile, and can tie
 * it to the logistic request command the move serves.
 */
using PC.Citizens;
using PC.Logistics;
using UnityEngine;

namespace PC.Positions
{
    /// <summary>
    /// An order for a citizen to go somewhere.
    /// </summary>
    public class PCCitizenPositionChangeOrder : PCAbstractPositionChangeOrder
    {
        public PCCitizen Citizen { get; private set; }

        public static PCCitizenPositionChangeOrder Create(PCCitizen citizen, PCLogisticPoint destination, Vector2Int destinationTilePosIndex,
            PCLogisticRequestExecuteCommand requestExecuteCommand = null)
        {
            var order = CreateInstance<PCCitizenPositionChangeOrder>();
            order.name = citizen.name;
            order.Citizen = citizen;
            // The request command stays null when the caller passes none, so plain moves carry no
            // request.
            order.SetDestination(destination, destinationTilePosIndex, requestExecuteCommand);
            return order;
        }
    }
}
