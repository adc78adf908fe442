/*
 * Pairs the leader-and-RectTransform event asset with a serializable UnityEvent. All three type
 * arguments must agree on the same Tuple payload.
 */
using System;
using PC.Citizens;
using UnityEngine;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventPCCitizenLeaderRectTransform : UnityEvent<Tuple<PCCitizenLeader, RectTransform>>
{
}

public class PCUIEventPCCitizenLeaderRectTransformListener : VMEventOneParameterListener
    <Tuple<PCCitizenLeader, RectTransform>, PCUIEventPCCitizenLeaderRectTransform, PCUIUnityEventPCCitizenLeaderRectTransform>
{
}
