/*
 * Event asset type carrying a PCBuldingsCategoryModel, created from the given editor menu path.
 */
using PC.ViewModels;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventBuildingCategory", menuName = "PC/UI/Events/TribesAndBuildingsToolbar/EventBuildingCategory")]
public class PCUIEventBuildingCategory : VMEventOneParameter<PCBuldingsCategoryModel> {}
