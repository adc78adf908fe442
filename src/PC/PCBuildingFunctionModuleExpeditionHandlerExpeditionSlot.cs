using System;
using PC.ViewModels;
using VM;

namespace PC
{
    /// <summary>
    /// One expedition of a building: prepared, on its way, or back with what it found.
    /// </summary>
    public class PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot : VMSerializableScriptableObject
    {
        public bool IsPrepared { get; private set; }

        public event Action<PCExpeditionReturnModel> EventNonSerializedExpeditionReturned;

        public void PrepareExpedition() => IsPrepared = true;

        public void CancelExpedition() => IsPrepared = false;

        public void ReturnExpedition(PCExpeditionReturnModel result)
        {
            IsPrepared = false;
            EventNonSerializedExpeditionReturned?.Invoke(result);
        }
    }
}
