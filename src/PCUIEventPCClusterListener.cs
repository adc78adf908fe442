/*
 * Pairs the PCCluster event asset with a serializable UnityEvent for inspector wiring.
 */
using System;
using PC;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventPCCluster : UnityEvent<PCCluster>
{
}

public class PCUIEventPCClusterListener : VMEventOneParameterListener<PCCluster, PCUIEventPCCluster, PCUIUnityEventPCCluster>
{
}
