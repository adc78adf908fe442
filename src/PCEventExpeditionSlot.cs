/*
 * Closes VMEventOneParameter over an expedition slot type so the event can exist as an asset.
 */
using PC;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCEventExpeditionSlot", menuName = "PC/UI/Events/Exploration/EventExpeditionSlot")] 
public class PCEventExpeditionSlot : VMEventOneParameter<PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot> 
{
    
}
