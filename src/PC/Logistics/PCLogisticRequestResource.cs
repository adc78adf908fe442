namespace PC.Logistics
{
    /// <summary>
    /// A request to bring a resource to its provider (a construction, a building's input) or take
    /// it away (a production's output) from a receiver's storage.
    /// </summary>
    public class PCLogisticRequestResource : PCLogisticRequest
    {
        public PCResource Resource { get; private set; }

        /// <summary>
        /// How much is still asked for.
        /// </summary>
        public int Amount { get; private set; }

        /// <summary>
        /// Whether the resource goes to the provider (else it is taken from it).
        /// </summary>
        public bool IsDelivery { get; private set; }

        /// <summary>
        /// How much the carrier carries now.
        /// </summary>
        public int ExecutingAmount { get; private set; }

        /// <summary>
        /// The most a carrier takes at once.
        /// </summary>
        public int CarryCapacity { get; private set; } = 1;

        public override bool IsRepeatable => Amount > 0;

        public void Setup(PCResource resource, int amount, bool isDelivery, int carryCapacity)
        {
            Resource = resource;
            Amount = amount;
            IsDelivery = isDelivery;
            CarryCapacity = carryCapacity > 0 ? carryCapacity : 1;
        }

        public override void OnExecutionStarted() => ExecutingAmount = System.Math.Min(Amount, CarryCapacity);

        public override int Execute(PCLogisticRequestExecutor executor)
        {
            int carried = ExecutingAmount;
            Amount -= carried;
            ExecutingAmount = 0;
            return GetProvider() ? GetProvider().ExecuteRequest(this, carried) : carried;
        }
    }
}
