/*
 * Pairs the UiScaleDefinition event asset with a serializable UnityEvent that takes the same
 * payload, for the inspector.
 */
using System;
using PC;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventUiScaleDefinition : UnityEvent<UiScaleDefinition> { }

public class PCUIEventUiScaleDefinitionListener : VMEventOneParameterListener<UiScaleDefinition,
    PCUIEventUiScaleDefinition, PCUIUnityEventUiScaleDefinition>
{
}
