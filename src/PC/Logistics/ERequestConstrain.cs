namespace PC.Logistics
{
    /// <summary>
    /// What a receiver must meet to take a request: nothing more (global, a recipient, in the
    /// flow), or workers of the kind the request needs.
    /// </summary>
    public enum ERequestConstrain
    {
        Global,
        Recipient,
        InFlow,
        and_worker,
        BuildingMustHaveBuilder,
        BuildingMustHaveUrbanists,
        BuildingMustBeProducingScavenger
    }
}
