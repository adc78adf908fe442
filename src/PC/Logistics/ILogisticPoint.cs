namespace PC.Logistics
{
    /// <summary>
    /// Something standing at a logistic point: a provider or a receiver of requests.
    /// </summary>
    public interface ILogisticPoint
    {
        PCLogisticPoint LogisticPoint { get; }
    }
}
