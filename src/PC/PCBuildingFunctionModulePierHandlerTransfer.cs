using System;

namespace PC
{
    /// <summary>
    /// A pier's transfer of citizens and goods across the water; tells its views when it ends.
    /// </summary>
    public class PCBuildingFunctionModulePierHandlerTransfer : PCBuildingFunctionModuleAbstract
    {
        public event Action<PCBuildingFunctionModulePierHandlerTransfer> EventNonSerializedTransferRemoved;

        public void RemoveTransfer() => EventNonSerializedTransferRemoved?.Invoke(this);
    }
}
