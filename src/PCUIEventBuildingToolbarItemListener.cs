/*
 * Pairs the toolbar-item event asset with a serializable UnityEvent that takes an
 * IStructureDetailsProvider, for inspector wiring.
 */
using System;
using PC;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventBuildingToolbarItem : UnityEvent<IStructureDetailsProvider>
{
}

public class PCUIEventBuildingToolbarItemListener : VMEventOneParameterListener<IStructureDetailsProvider,
    PCUIEventBuildingToolbarItem, PCUIUnityEventBuildingToolbarItem>
{
}
