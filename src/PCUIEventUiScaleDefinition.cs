/*
 * Event asset type carrying a UiScaleDefinition, created from the Settings menu.
 */
using PC;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventUiScaleDefinition", menuName = "PC/UI/Events/Settings/EventUiScaleDefinition")]
public class PCUIEventUiScaleDefinition : VMEventOneParameter<UiScaleDefinition> {}
