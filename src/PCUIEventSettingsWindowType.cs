/*
 * Event asset type carrying an ESettingsWindowType value, created from the Settings menu.
 */
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventSettingsWindow", menuName = "PC/UI/Events/Settings/SettingsWindowType")]
public class PCUIEventSettingsWindowType : VMEventOneParameter<ESettingsWindowType> {}
