/*
 * Pairs the PCStructureInstance event asset with a serializable UnityEvent of the same payload for
 * the inspector.
 */
using System;
using PC;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventStructureInstance : UnityEvent<PCStructureInstance>
{
}

public class PCUIEventStructureInstanceListener : VMEventOneParameterListener<PCStructureInstance,
    PCUIEventStructureInstance, PCUIUnityEventStructureInstance>
{
}
