namespace PC.Logistics
{
    /// <summary>
    /// A request to walk to an exploration point; the carrier's arrival explores it.
    /// </summary>
    public class PCLogisticRequestExplore : PCLogisticRequest
    {
        public PCLogisticExplorationPoint ExplorationPoint => GetProvider() ? GetProvider().LogisticPoint as PCLogisticExplorationPoint : null;

        public override int Execute(PCLogisticRequestExecutor executor)
        {
            if (ExplorationPoint)
            {
                ExplorationPoint.Explore();
            }
            return 0;
        }
    }
}
