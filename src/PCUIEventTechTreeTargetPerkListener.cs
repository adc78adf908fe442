/*
 * Pairs the tech-tree perk event asset with a serializable UnityEvent that takes a PCTechTreePerk.
 */
using System;
using PC.TechTree;
using UnityEngine.Events;
using VM;

[Serializable]
public class PCUIUnityEventTechTreeTargetPerk : UnityEvent<PCTechTreePerk> { }

public class PCUIEventTechTreeTargetPerkListener : VMEventOneParameterListener<PCTechTreePerk,
    PCUIEventTechTreeTargetPerk, PCUIUnityEventTechTreeTargetPerk>
{
}
