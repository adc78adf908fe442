namespace PC
{
    /// <summary>
    /// A function transmitting (a radio mast).
    /// </summary>
    public interface IPCBuildingFunctionModuleTransmissionHandlerProvider
    {
        PCBuildingFunctionModuleTransmissionHandler TransmissionHandlerModule { get; }
    }
}
