using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying an int.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventIntParameter", menuName = "PC/Core/Events/PCCoreEventIntParameter")]
    public class PCCoreEventIntParameter : VMEventOneParameter<int>
    {
    }
}
