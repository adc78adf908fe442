/*
 * Event asset type carrying a PCTechTreePerk, created from the TechTree editor menu.
 */
using PC.TechTree;
using UnityEngine;
using VM;

[CreateAssetMenu(fileName = "PCUIEventTechTreeTargetPerk", menuName = "PC/UI/Events/TechTree/TechTreeTargetPerk")]
public class PCUIEventTechTreeTargetPerk : VMEventOneParameter<PCTechTreePerk> {}
