/*
 * Event asset type whose payload is any IStructureDetailsProvider, created from the editor menu.
 */
using PC.ViewModels;
using UnityEngine;
using VM;
using PC;

[CreateAssetMenu(fileName = "PCUIEventBuildingToolbarItem", menuName = "PC/UI/Events/TribesAndBuildingsToolbar/EventBuildingToolbarItem")]
public class PCUIEventBuildingToolbarItem : VMEventOneParameter<IStructureDetailsProvider> {}
