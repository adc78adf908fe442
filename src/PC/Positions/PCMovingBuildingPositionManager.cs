namespace PC.Positions
{
    /// <summary>
    /// Where a moving building is and the move it makes now.
    /// </summary>
    public class PCMovingBuildingPositionManager : PCAbstractPositionManager
    {
        public PCMovingBuildingInstance MovingBuildingInstance { get; }
        public PCMovingBuildingPositionModifiers Modifiers { get; }

        public PCMovingBuildingPositionManager(PCMovingBuildingInstance movingBuildingInstance)
        {
            MovingBuildingInstance = movingBuildingInstance;
            Modifiers = new PCMovingBuildingPositionModifiers(movingBuildingInstance);
        }

        /// <summary>
        /// A new move of the building for the order; start it with the path it takes.
        /// </summary>
        public PCMovingBuildingPositionChangeCommand ChangePosition(PCAbstractPositionChangeOrder order)
        {
            var command = PCMovingBuildingPositionChangeCommand.Create(this, order);
            BeginPositionChange(command);
            return command;
        }
    }
}
