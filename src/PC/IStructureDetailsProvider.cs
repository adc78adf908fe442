using PC.Logistics;

namespace PC
{
    /// <summary>
    /// What the details panel and the toolbar can show: a building archetype, a building, a
    /// structure or a road, whichever this is.
    /// </summary>
    public interface IStructureDetailsProvider
    {
        PCBuilding ProvideBuilding { get; }
        PCBuildingInstance ProvideBuildingInstance { get; }
        PCStructureInstance ProvideStructureInstance { get; }
        PCLogisticRoad ProvideRoad { get; }
    }
}
