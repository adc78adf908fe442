namespace PC
{
    /// <summary>
    /// A function where citizens live.
    /// </summary>
    public interface IPCBuildingFunctionModuleCitizensHolderProvider
    {
        PCBuildingFunctionModuleCitizensHolder CitizensHolderModule { get; }
    }
}
