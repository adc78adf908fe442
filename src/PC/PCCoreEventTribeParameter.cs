using PC.Citizens;
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying a tribe.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventTribeParameter", menuName = "PC/Core/Events/PCCoreEventTribeParameter")]
    public class PCCoreEventTribeParameter : VMEventOneParameter<PCCitizenTribe>
    {
    }
}
