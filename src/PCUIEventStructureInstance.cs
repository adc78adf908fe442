/*
 * Event asset type carrying a PCStructureInstance, created from the toolbar editor menu.
 */
using PC;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventStructureInstance", menuName = "PC/UI/Events/TribesAndBuildingsToolbar/EventStructureInstance")]
public class PCUIEventStructureInstance : VMEventOneParameter<PCStructureInstance> {}
