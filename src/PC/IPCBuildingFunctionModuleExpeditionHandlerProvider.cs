namespace PC
{
    /// <summary>
    /// A function sending out expeditions.
    /// </summary>
    public interface IPCBuildingFunctionModuleExpeditionHandlerProvider
    {
        PCBuildingFunctionModuleExpeditionHandler ExpeditionHandler { get; }
    }
}
