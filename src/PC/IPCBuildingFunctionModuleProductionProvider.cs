namespace PC
{
    /// <summary>
    /// A function working in production cycles.
    /// </summary>
    public interface IPCBuildingFunctionModuleProductionProvider
    {
        PCBuildingFunctionModuleProductionSubmodule GetProductionSubmodule();
    }
}
