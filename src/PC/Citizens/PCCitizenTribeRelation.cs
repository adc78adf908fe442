using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// How two tribes get on, from 0 to 100, with what made its last change: contact in shared
    /// districts, ideologies held against each other and encounters in shared homes.
    /// </summary>
    public class PCCitizenTribeRelation
    {
        private readonly PCCitizenTribeRelationManager Manager;
        private float Value;
        private float LastChangeValue;

        public PCCitizenTribe Tribe1 { get; }
        public PCCitizenTribe Tribe2 { get; }

        /// <summary>
        /// The share of both tribes' citizens, 0 to 1, that live in districts where both tribes live.
        /// </summary>
        public float LastContact { get; private set; }
        public int LastIdeologyDifference { get; private set; }
        public int LastSocialEncounters { get; private set; }

        /// <summary>
        /// The change the next calculation would give with the district transfers being prepared.
        /// </summary>
        public float PredictedChange { get; private set; }

        public PCCitizenTribeRelation(PCCitizenTribeRelationManager manager, PCCitizenTribe tribe1, PCCitizenTribe tribe2, float value)
        {
            Manager = manager;
            Tribe1 = tribe1;
            Tribe2 = tribe2;
            Value = value;
        }

        public float GetValue() => Value;

        public float GetLastChange() => LastChangeValue;

        public int[] GetRelationsBrackets() => Manager.RelationBrackets;

        /// <summary>
        /// The number of brackets the value has reached.
        /// </summary>
        public int GetRelationLevel(float value, int[] brackets = null) => (brackets ?? Manager.RelationBrackets).Count(b => value >= b);

        /// <summary>
        /// The index of the bracket the value falls in: the number of bracket bounds below it.
        /// </summary>
        public int GetBracketIndex(float value, IReadOnlyList<float> brackets) => brackets.Count(b => value > b);

        public int GetTotalCitizens() => Tribe1.Citizens.Count + Tribe2.Citizens.Count;

        public int GetCitizensCountInSameClusters() =>
            Tribe1.Citizens.Concat(Tribe2.Citizens).Count(c => c.ClusterCitizenManager && IsSharedCluster(c.ClusterCitizenManager, false));

        public void DEBUG_ChangeRelationValue(float newValue)
        {
            LastChangeValue = newValue - Value;
            Value = Mathf.Clamp(newValue, 0f, 100f);
        }

        public void CalculatePredictionChangeAfterClusterTransfer() => PredictedChange = CalculateChange(true);

        /// <summary>
        /// Applies this period's change.
        /// </summary>
        public void Recalculate()
        {
            float change = CalculateChange(false);
            float newValue = Mathf.Clamp(Value + change, 0f, 100f);
            LastChangeValue = newValue - Value;
            Value = newValue;
            PredictedChange = 0f;
        }

        private float CalculateChange(bool withTransfers)
        {
            int total = GetTotalCitizens();
            int inSameClusters = Tribe1.Citizens.Concat(Tribe2.Citizens).Select(c => c.ClusterCitizenManager).Where(m => m)
                .Count(m => IsSharedCluster(m, withTransfers));
            LastContact = total == 0 ? 0f : (float)inSameClusters / total;
            LastIdeologyDifference = Tribe1.TribeIdeologyManager.GetDifference(Tribe2.TribeIdeologyManager);
            LastSocialEncounters = Tribe1.Citizens.Count(c => c.Residence && Tribe2.Citizens.Any(o => o.Residence == c.Residence));
            return Manager.ContactWeight * (2f * LastContact - 1f)
                   - Manager.IdeologyDifferenceWeight * LastIdeologyDifference
                   + Manager.SocialEncounterWeight * LastSocialEncounters;
        }

        private bool IsSharedCluster(PCClusterCitizenManager cluster, bool withTransfers) =>
            cluster.GetSimulatedCitizenOfTribeCount(Tribe1, withTransfers) > 0 && cluster.GetSimulatedCitizenOfTribeCount(Tribe2, withTransfers) > 0;
    }
}
