using PC.TechTree;
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying a tech tree perk.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventTechTreePerkParameter", menuName = "PC/Core/Events/PCCoreEventTechTreePerkParameter")]
    public class PCCoreEventTechTreePerkParameter : VMEventOneParameter<PCTechTreePerk>
    {
    }
}
