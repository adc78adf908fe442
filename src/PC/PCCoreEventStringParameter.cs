using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying a string.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventStringParameter", menuName = "PC/Core/Events/PCCoreEventStringParameter")]
    public class PCCoreEventStringParameter : VMEventOneParameter<string>
    {
    }
}
