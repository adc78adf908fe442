using PC.Citizens;

namespace PC.Positions
{
    /// <summary>
    /// Where a citizen is and the move it makes now.
    /// </summary>
    public class PCCitizenPositionManager : PCAbstractPositionManager
    {
        public PCCitizen Citizen { get; }

        /// <summary>
        /// Whether the citizen's capsule is set apart from the others walking with it.
        /// </summary>
        public bool IncreaseOffsetForGroup { get; set; }

        /// <summary>
        /// A citizen stands still at first: its move is one not started.
        /// </summary>
        public PCCitizenPositionManager(PCCitizen citizen)
        {
            Citizen = citizen;
            BeginPositionChange(PCCitizenPositionChangeCommand.Create(this, null));
        }

        /// <summary>
        /// A new move of the citizen for the order; start it with the path it takes.
        /// </summary>
        public PCCitizenPositionChangeCommand ChangePosition(PCCitizenPositionChangeOrder order)
        {
            var command = PCCitizenPositionChangeCommand.Create(this, order);
            BeginPositionChange(command);
            return command;
        }
    }
}
