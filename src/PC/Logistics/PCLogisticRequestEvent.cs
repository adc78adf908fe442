namespace PC.Logistics
{
    /// <summary>
    /// A request to go to the place of a game event (e.g. to pick up what it left).
    /// </summary>
    public class PCLogisticRequestEvent : PCLogisticRequest
    {
    }
}
