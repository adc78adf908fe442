using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying a structure instance.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventStructureParameter", menuName = "PC/Core/Events/PCCoreEventStructureParameter")]
    public class PCCoreEventStructureParameter : VMEventOneParameter<PCStructureInstance>
    {
    }
}
