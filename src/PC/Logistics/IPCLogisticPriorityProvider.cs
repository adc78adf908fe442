namespace PC.Logistics
{
    /// <summary>
    /// A structure whose requests the player can give a priority.
    /// </summary>
    public interface IPCLogisticPriorityProvider
    {
        PCLogisticPriority LogisticPriority { get; }
    }
}
