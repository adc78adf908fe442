using System.Collections.Generic;

namespace PC
{
    /// <summary>
    /// The expedition slots of a building sending expeditions out.
    /// </summary>
    public class PCBuildingFunctionModuleExpeditionHandler : PCBuildingFunctionModuleAbstract
    {
        public List<PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot> ExpeditionSlots { get; } = new List<PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot>();

        public override void OnTick()
        {
            foreach (var slot in ExpeditionSlots)
            {
                slot.OnTick();
            }
        }
    }
}
