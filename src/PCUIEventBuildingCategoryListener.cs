/*
 * Pairs the building-category event asset with a serializable, non-generic UnityEvent subclass for
 * the inspector.
 */
using System;
using PC.ViewModels;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventBuildingCategory : UnityEvent<PCBuldingsCategoryModel> {}

public class PCUIEventBuildingCategoryListener : VMEventOneParameterListener<PCBuldingsCategoryModel,
    PCUIEventBuildingCategory, PCUIUnityEventBuildingCategory>
{
}
