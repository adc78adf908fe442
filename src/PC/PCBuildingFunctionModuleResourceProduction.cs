using System.Collections.Generic;
using System.Linq;

namespace PC
{
    /// <summary>
    /// What a production makes: its potential products, the deposits it works within its range
    /// and the heaps its products go to at each cycle's end.
    /// </summary>
    public class PCBuildingFunctionModuleResourceProduction : PCBuildingFunctionModuleAbstract
    {
        /// <summary>
        /// The deposits within the building's range, by the structures they lie on.
        /// </summary>
        public Dictionary<PCStructureInstance, PCResourceDepositInstance> DepositsInRange { get; } = new Dictionary<PCStructureInstance, PCResourceDepositInstance>();

        /// <summary>
        /// The deposit the workers take from now.
        /// </summary>
        public PCResourceDepositInstance CurrentRangeResourceProvider => DepositsInRange.Values.FirstOrDefault(d => d && !d.IsEmpty());

        public PCResourceSet GetPotentialProducts => RootFunction.Function.Resources;

        /// <summary>
        /// A cycle ended: its products go onto the building's heaps, taken from the deposit
        /// worked when the production needs one.
        /// </summary>
        public void Produce()
        {
            var building = RootFunction.BuildingInstance;
            foreach (var pair in GetPotentialProducts.ValueByResource)
            {
                int amount = pair.Value;
                if (building.Building.RequireResourceDeposit || DepositsInRange.Count > 0)
                {
                    var deposit = CurrentRangeResourceProvider ?? building.GetStructureInstance().GetResourceDepositInstance();
                    amount = deposit ? deposit.Extract(pair.Key, amount) : 0;
                }
                building.AddProducts(pair.Key, amount);
            }
        }
    }
}
