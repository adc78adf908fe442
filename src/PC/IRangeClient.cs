namespace PC
{
    /// <summary>
    /// A function reaching the structures within a range of its building.
    /// </summary>
    public interface IRangeClient
    {
        PCBuildingRange GetBuildingRange();
    }
}
