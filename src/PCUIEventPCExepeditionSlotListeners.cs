/*
 * Pairs the PCEventExpeditionSlot asset with a serializable UnityEvent that takes the same
 * expedition slot type.
 */
using System;
using PC;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventExpeditionSlot : UnityEvent<PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot>
{
}

public class PCEventExpeditionSlotListener : VMEventOneParameterListener<PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot,
    PCEventExpeditionSlot, PCUIUnityEventExpeditionSlot>
{
}
