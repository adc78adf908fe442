namespace PC
{
    /// <summary>
    /// A production that works the deposits within the building's range (an extractor, a pump).
    /// </summary>
    public class PCBuildingFunctionRangeResourceProduction : PCBuildingFunctionResourceProduction
    {
        /// <summary>
        /// Each tick the deposits of its products lying within the building's range are those
        /// its workers can take from.
        /// </summary>
        public override void OnTick()
        {
            var depositsInRange = GetResourceProductionModule().DepositsInRange;
            depositsInRange.Clear();
            var structure = BuildingInstance.GetStructureInstance();
            if (structure)
            {
                var manager = BuildingInstance.Building.Manager;
                var rangeData = default(PCBuildingRange.RangeData);
                foreach (var deposit in PCResourceDepositInstance.GetDepositsInRange(BuildingInstance.Building, manager, manager.DepositManager, null, structure.GridCoords, ref rangeData, false))
                {
                    depositsInRange[deposit] = deposit.GetResourceDepositInstance();
                }
            }
            base.OnTick();
        }
    }
}
