/*
 * Creates the command that carries out a moving building's position change order, binding it to
 * that building's position manager through the base Setup.
 */
namespace PC.Positions
{
    /// <summary>
    /// A moving building's move.
    /// </summary>
    public class PCMovingBuildingPositionChangeCommand : PCAbstractPositionChangeCommand
    {
        public static PCMovingBuildingPositionChangeCommand Create(PCMovingBuildingPositionManager positionManager, PCAbstractPositionChangeOrder order)
        {
            var command = CreateInstance<PCMovingBuildingPositionChangeCommand>();
            // Every such command gets the same fixed name.
            command.name = "MovingBuildingMove";
            command.Setup(positionManager, order);
            return command;
        }
    }
}
