namespace PC.Logistics
{
    /// <summary>
    /// A construction or demolition that asks carriers for what it needs.
    /// </summary>
    public interface IPCConstructionRequestsProvider
    {
    }
}
