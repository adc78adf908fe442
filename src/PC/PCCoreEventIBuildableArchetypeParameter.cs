using UnityEngine;
using VM;

namespace PC
{
    /// <summary>
    /// Event asset carrying a buildable archetype.
    /// </summary>
    [CreateAssetMenu(fileName = "PCCoreEventIBuildableArchetypeParameter", menuName = "PC/Core/Events/PCCoreEventIBuildableArchetypeParameter")]
    public class PCCoreEventIBuildableArchetypeParameter : VMEventOneParameter<IBuildableArchetype>
    {
    }
}
