using System;

namespace PC
{
    /// <summary>
    /// The production cycle of a function: each tick the points of its workers go into the
    /// cycle; at the cycle's end its user gets the products and a new cycle starts.
    /// </summary>
    public class PCBuildingFunctionModuleProductionSubmodule : PCBuildingFunctionModuleAbstract, IProductionClient
    {
        private Func<int> PointsPerTick;

        public PCProductionCycle ProductionCycle { get; private set; }

        /// <summary>
        /// The module the products of each cycle go to.
        /// </summary>
        public PCBuildingFunctionModuleAbstract LinkedUser { get; private set; }

        public event Action EventFinishedProductionCycle;
        public event Action<PCBuildingFunctionModuleProductionSubmodule> EventProductionProgressUpdated;

        public void Initialize(int productionPoints, PCBuildingFunctionModuleAbstract linkedUser, Func<int> pointsPerTick)
        {
            ProductionCycle = PCProductionCycle.Create(this, productionPoints);
            LinkedUser = linkedUser;
            PointsPerTick = pointsPerTick;
        }

        public int GetProductionCyclePoints() => ProductionCycle.ProductionPoints;

        public PCProductionCycle GetProductionCycle() => ProductionCycle;

        public override void OnTick()
        {
            int points = PointsPerTick != null ? PointsPerTick() : 0;
            bool done = ProductionCycle.AddProductionPoints(points);
            EventProductionProgressUpdated?.Invoke(this);
            if (done)
            {
                EventFinishedProductionCycle?.Invoke();
                ProductionCycle.Run();
            }
        }
    }
}
