using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.UI
{
    /// <summary>
    /// The logistic priorities the player can choose, read from data/: the number and name of
    /// each, by id.
    /// </summary>
    public class PCUIPriorityVisualDefinition : ScriptableObject
    {
        [Serializable]
        public class PriorityDefinition
        {
            public int PriorityNumber;
            public string NameKey;
            public Sprite Icon;
            public Color Color = Color.white;

            public int GetPriorityNumber() => PriorityNumber;

            public Sprite GetIcon() => Icon;

            public Color GetColor() => Color;

            public string GetName() => NameKey.GetTranslationFromId() ?? NameKey;
        }

        public Dictionary<string, PriorityDefinition> PriorityDefinitions = new Dictionary<string, PriorityDefinition>();

        /// <summary>
        /// The definition of the priority number, or the closest one below it.
        /// </summary>
        public PriorityDefinition GetDefinition(int priority) =>
            PriorityDefinitions.Values.Where(d => d.PriorityNumber <= priority).OrderByDescending(d => d.PriorityNumber).FirstOrDefault()
            ?? PriorityDefinitions.Values.OrderBy(d => d.PriorityNumber).FirstOrDefault();
    }
}
