namespace PC.Positions
{
    /// <summary>
    /// What slows a moving building's move: carried by fewer travelers than it has places for,
    /// it goes at their share of a walker's pace.
    /// </summary>
    public class PCMovingBuildingPositionModifiers
    {
        private readonly PCMovingBuildingInstance MovingBuildingInstance;

        public PCMovingBuildingPositionModifiers(PCMovingBuildingInstance movingBuildingInstance)
        {
            MovingBuildingInstance = movingBuildingInstance;
        }

        /// <summary>
        /// How many times longer the move takes than a walk: the places of the primary workforce
        /// over the travelers carrying the building, at least 1.
        /// </summary>
        public float GlobalModifier
        {
            get
            {
                var workforce = MovingBuildingInstance.GetPrimaryWorkforce();
                int places = workforce ? workforce.GetWorkforceSlots() : 0;
                int travelers = MovingBuildingInstance.Travelers.Count;
                return travelers > 0 && places > travelers ? (float)places / travelers : 1f;
            }
        }
    }
}
