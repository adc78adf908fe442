using System;
using System.Collections.Generic;
using VM;

namespace PC.Building
{
    /// <summary>
    /// The changes traits and perks make to a building: a sum per modifier, changed as they are
    /// added and removed.
    /// </summary>
    public class PCBuildingTraitsManager : VMSerializableScriptableObject
    {
        private readonly Dictionary<EBuildingModifiers, int> IntModifiers = new Dictionary<EBuildingModifiers, int>();

        public event Action<EBuildingModifiers> EventModifierChanged;

        public int GetIntModifier(EBuildingModifiers modifier) => IntModifiers.TryGetValue(modifier, out int value) ? value : 0;

        public void AddIntModifier(EBuildingModifiers modifier, int value)
        {
            IntModifiers[modifier] = GetIntModifier(modifier) + value;
            EventModifierChanged?.Invoke(modifier);
        }
    }
}
