using System.Collections.Generic;
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying a list of strings.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventStringListParameter", menuName = "PC/Core/Events/PCCoreEventStringListParameter")]
    public class PCCoreEventStringListParameter : VMEventOneParameter<List<string>>
    {
    }
}
