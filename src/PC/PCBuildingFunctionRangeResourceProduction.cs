namespace PC
{
    /// <summary>
    /// A production that works the deposits within the building's range (an extractor, a pump).
    /// </summary>
    public class PCBuildingFunctionRangeResourceProduction : PCBuildingFunctionResourceProduction
    {
    }
}
