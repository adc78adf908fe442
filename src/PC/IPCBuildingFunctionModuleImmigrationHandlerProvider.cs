namespace PC
{
    /// <summary>
    /// A function searching for newcomers.
    /// </summary>
    public interface IPCBuildingFunctionModuleImmigrationHandlerProvider
    {
        PCBuildingFunctionModuleImmigrationHandler GetImmigrationHandlerModule();
    }
}
