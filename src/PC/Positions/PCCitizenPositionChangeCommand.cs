/*
 * Creates a citizen move command named after its order, or "CitizenMove" when there is none, and
 * sets it up with the position manager.
 */
namespace PC.Positions
{
    /// <summary>
    /// A citizen's move.
    /// </summary>
    public class PCCitizenPositionChangeCommand : PCAbstractPositionChangeCommand
    {
        public static PCCitizenPositionChangeCommand Create(PCCitizenPositionManager positionManager, PCAbstractPositionChangeOrder order)
        {
            var command = CreateInstance<PCCitizenPositionChangeCommand>();
            command.name = order ? order.name : "CitizenMove";
            // Setup runs after naming, so the command takes both its manager and its order from
            // this call.
            command.Setup(positionManager, order);
            return command;
        }
    }
}
