using UnityEngine;

namespace PC
{
    /// <summary>
    /// A boat of a pier under way with citizens, carrying out one transfer of the pier.
    /// </summary>
    public class PCPierTransportInstance : ScriptableObject
    {
        public PCBuildingFunctionModulePierHandlerTransfer ProvideTransfer { get; private set; }

        public static PCPierTransportInstance Create(PCBuildingFunctionModulePierHandlerTransfer transfer)
        {
            var instance = CreateInstance<PCPierTransportInstance>();
            instance.name = transfer ? "Transport " + transfer.name : "Transport";
            instance.ProvideTransfer = transfer;
            return instance;
        }
    }
}
