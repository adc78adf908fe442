/*
 * Pairs the PCEventResourceValue asset with a serializable UnityEvent that receives a resource and
 * its int value.
 */
using System;
using System.Collections.Generic;
using PC;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUnityEventResourceValue : UnityEvent<KeyValuePair<PCResource, int>> { }

public class PCEventResourceValueListener : VMEventOneParameterListener<KeyValuePair<PCResource, int>, PCEventResourceValue, PCUnityEventResourceValue>
{
}
