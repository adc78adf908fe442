using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying a bool.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventBoolParameter", menuName = "PC/Core/Events/PCCoreEventBoolParameter")]
    public class PCCoreEventBoolParameter : VMEventOneParameter<bool>
    {
    }
}
