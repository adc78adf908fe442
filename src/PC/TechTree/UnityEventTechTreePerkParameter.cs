/*
 * Serializable UnityEvent that carries a tech tree perk, so perk callbacks can be wired in the
 * Inspector.
 */
using System;
using UnityEngine.Events;

namespace PC.TechTree
{
    [Serializable]
    public class UnityEventTechTreePerkParameter : UnityEvent<PCTechTreePerk>
    {
    }
}
