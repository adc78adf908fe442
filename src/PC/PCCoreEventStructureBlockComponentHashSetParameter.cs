using System.Collections.Generic;
using PC.WorldView;
using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying a set of structure block components.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventStructureBlockComponentHashSetParameter", menuName = "PC/Core/Events/PCCoreEventStructureBlockComponentHashSetParameter")]
    public class PCCoreEventStructureBlockComponentHashSetParameter : VMEventOneParameter<HashSet<StructureBlockComponent>>
    {
    }
}
