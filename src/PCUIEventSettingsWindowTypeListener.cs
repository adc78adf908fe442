/*
 * Pairs the settings-window-type event asset with a serializable UnityEvent that takes an
 * ESettingsWindowType.
 */
using System;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventSettingsWindowType : UnityEvent<ESettingsWindowType> { }

public class PCUIEventSettingsWindowTypeListener : VMEventOneParameterListener<ESettingsWindowType,
    PCUIEventSettingsWindowType, PCUIUnityEventSettingsWindowType>
{
}
