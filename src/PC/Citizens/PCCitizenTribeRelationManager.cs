using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The relations between the tribes and the weights of what changes them, read from data/;
    /// recalculates them all each period and raises an event then.
    /// </summary>
    public class PCCitizenTribeRelationManager : ScriptableObject
    {
        public float StartingValue = 50f;
        public int[] RelationBrackets = { 20, 40, 60, 80 };
        public float ContactWeight = 1f;
        public float IdeologyDifferenceWeight = 1f;
        public float SocialEncounterWeight = 0.1f;

        /// <summary>
        /// Game ticks between two calculations.
        /// </summary>
        public int RecalculatePeriodTicks = 300;

        private readonly List<PCCitizenTribeRelation> Relations = new List<PCCitizenTribeRelation>();

        public event Action EventRelationsCalculate;

        /// <summary>
        /// Makes one relation for each pair of the given tribes, shared by both.
        /// </summary>
        public void CreateRelations(IReadOnlyList<PCCitizenTribe> tribes)
        {
            Relations.Clear();
            for (int i = 0; i < tribes.Count; i++)
            {
                tribes[i].GetRelations().Clear();
            }
            for (int i = 0; i < tribes.Count; i++)
            {
                for (int j = i + 1; j < tribes.Count; j++)
                {
                    var relation = new PCCitizenTribeRelation(this, tribes[i], tribes[j], StartingValue);
                    tribes[i].GetRelations()[tribes[j]] = relation;
                    tribes[j].GetRelations()[tribes[i]] = relation;
                    Relations.Add(relation);
                }
            }
        }

        public void OnTick(int tick)
        {
            if (RecalculatePeriodTicks > 0 && tick % RecalculatePeriodTicks == 0)
            {
                RecalculateAll();
            }
        }

        public void DEBUG_UpdateAllChanges() => RecalculateAll();

        private void RecalculateAll()
        {
            foreach (var relation in Relations)
            {
                relation.Recalculate();
            }
            EventRelationsCalculate?.Invoke();
        }
    }
}
