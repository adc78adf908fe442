namespace PC
{
    /// <summary>
    /// A function taking transport requests.
    /// </summary>
    public interface IPCBuildingFunctionModuleRequestHandlerProvider
    {
        PCBuildingFunctionModuleRequestHandler RequestHandler { get; }
    }
}
