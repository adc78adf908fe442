namespace PC.Citizens
{
    /// <summary>
    /// A structure whose places citizens use (workers' or visitors' places).
    /// </summary>
    public interface IPCUsageSlotsProvider
    {
        PCStructureContentUsageSlots GetUsageSlots();
    }
}
