/*
 * Pairs the PCEventWithChoiceAsset event asset with a serializable UnityEvent of that payload for
 * inspector wiring.
 */
using System;
using PC;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventPCEventWithChoiceAsset : UnityEvent<PCEventWithChoiceAsset>
{
}

public class PCUIEventPCEventWithChoiceAssetListener : VMEventOneParameterListener<PCEventWithChoiceAsset,
    PCUIEventPCEventWithChoiceAsset, PCUIUnityEventPCEventWithChoiceAsset>
{
}
