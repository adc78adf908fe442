using UnityEngine;

namespace PC
{
    /// <summary>
    /// Event asset carrying a tech tree perk.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventTechTreePerkParameter", menuName = "PC/Core/Events/PCCoreEventTechTreePerkParameter")]
    public class PCCoreEventTechTreePerkParameter : PCUIEventTechTreeTargetPerk
    {
    }
}
