using System.Collections.Generic;
using PC.TerrainGrid;

namespace PC
{
    /// <summary>
    /// A structure content that gives a service over a range of grid tiles: the range and the
    /// tiles it fully and actively reaches.
    /// </summary>
    public interface IPCBuildingServiceGridRangeInfoProvider
    {
        PCBuildingRange.RangeData GetServiceRangeData(PCBuildingService service);
        IReadOnlyList<PCTerrainGridTile> GetServiceFullRangeTiles(PCBuildingService service);
        IReadOnlyList<PCTerrainGridTile> GetServiceActiveRangeTiles(PCBuildingService service);
    }
}
