namespace PC.Logistics
{
    /// <summary>
    /// A request to gather from a deposit of a scavenge area; each trip brings back what a carrier
    /// can take until the deposit runs out.
    /// </summary>
    public class PCLogisticRequestScavenge : PCLogisticRequest
    {
        public override bool IsRepeatable => GetProvider() && GetProvider().IsRequestRepeatable(this);
    }
}
