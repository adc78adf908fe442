namespace PC.Logistics
{
    /// <summary>
    /// Where a logistic request stands: waiting for a carrier, locked (no receiver can take it),
    /// carried, done or cancelled.
    /// </summary>
    public enum ELogisticRequestState
    {
        Waiting,
        Locked,
        Executing,
        Completed,
        Canceled
    }
}
