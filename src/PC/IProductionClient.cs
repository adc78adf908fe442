namespace PC
{
    /// <summary>
    /// What works in production cycles (a construction, a producer).
    /// </summary>
    public interface IProductionClient
    {
        PCProductionCycle GetProductionCycle();
    }
}
