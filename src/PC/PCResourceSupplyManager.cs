/*
 * Builds one supply per needed resource from a resource set and reports how much of a set of needs
 * they cover. It also lists the supplies' amounts, capacities and ids in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using VM;

namespace PC
{
    /// <summary>
    /// The supplies of a structure, one per resource it needs.
    /// </summary>
    public class PCResourceSupplyManager : VMSerializableScriptableObject
    {
        public List<PCResourceSupply> Supplies { get; } = new List<PCResourceSupply>();

        public static PCResourceSupplyManager Create(PCResourceSet needed)
        {
            var manager = CreateInstance<PCResourceSupplyManager>();
            manager.name = "Supplies";
            if (needed)
            {
                foreach (var pair in needed.ValueByResource)
                {
                    // Each entry's value goes in as the supply's size. For example, a need of 4
                    // wood gives a wood supply made with 4.
                    manager.Supplies.Add(PCResourceSupply.Create(pair.Key, pair.Value));
                }
            }
            return manager;
        }

        public PCResourceSupply GetSupplyByResource(PCResource resource) => Supplies.FirstOrDefault(s => s.Resource == resource);

        /// <summary>
        /// How much of the needed amounts the supplies hold, as a share from 0 to 1.
        /// </summary>
        public float GetSupplyFullfillAsPercentage(PCResourceSet needed)
        {
            // A missing set, or one whose total is zero or less, counts as fully met, so the
            // method never divides by zero.
            if (!needed || needed.TotalAmount <= 0)
            {
                return 1f;
            }
            // Each resource counts at most its needed amount, so a surplus of one resource cannot
            // cover a lack of another. A resource with no supply counts as 0. For example, needs
            // of 4 wood and 2 stone (total 6) against 6 wood and 1 stone held give
            // min(4,6)+min(2,1)=5, which is 5/6, about 0.83.
            int held = needed.ValueByResource.Sum(p => System.Math.Min(p.Value, GetSupplyByResource(p.Key) ? GetSupplyByResource(p.Key).Amount : 0));
            return (float)held / needed.TotalAmount;
        }

        /// <summary>
        /// The three lists follow the order of Supplies, so index i matches across them.
        /// </summary>
        public List<int> GetAllSuppliesAmounts() => Supplies.Select(s => s.Amount).ToList();

        public List<int> GetAllSuppliesCapacities() => Supplies.Select(s => s.Capacity).ToList();

        public List<string> GetAllSuppliesIDs() => Supplies.Select(s => s.Resource.GetId()).ToList();
    }
}
