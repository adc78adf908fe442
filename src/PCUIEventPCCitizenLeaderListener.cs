/*
 * Pairs the PCCitizenLeader event asset with a serializable UnityEvent of the same payload for use
 * in the inspector.
 */
using System;
using PC;
using PC.Citizens;
using UnityEngine;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventPCCitizenLeader : UnityEvent<PCCitizenLeader>
{
}

public class PCUIEventPCCitizenLeaderListener : VMEventOneParameterListener<PCCitizenLeader, PCUIEventPCCitizenLeader,
    PCUIUnityEventPCCitizenLeader>
{
}
