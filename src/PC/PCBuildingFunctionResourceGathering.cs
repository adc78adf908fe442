using PC.Buildings;

namespace PC
{
    /// <summary>
    /// A function gathering from a group of deposits the player marked for it.
    /// </summary>
    public class PCBuildingFunctionResourceGathering : PCBuildingFunctionWithWorkforces
    {
        /// <summary>
        /// The deposit group the gatherers work.
        /// </summary>
        public class GroupHandler
        {
            public PCDepositGroup DepositGroup { get; set; }
        }

        public GroupHandler GatheringGroupHandler { get; } = new GroupHandler();
    }
}
