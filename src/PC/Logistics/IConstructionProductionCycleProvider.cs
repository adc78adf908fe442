using System;

namespace PC.Logistics
{
    /// <summary>
    /// A construction (or demolition, or upgrade) run as a production cycle: what it builds, its
    /// cycle, the provider of its requests, and its events when it runs and ends.
    /// </summary>
    public interface IConstructionProductionCycleProvider
    {
        IBuildableArchetype GetConstructionArchetype { get; }
        bool IsUpgradeCommand { get; }
        PCLogisticRequestProvider ConstructionRequestProvider { get; }

        event Action<IPCConstructionRequestsProvider> EventConstructionRunned;
        event Action<IPCConstructionRequestsProvider> EventConstructionFinished;

        PCProductionCycle GetProductionCycle();
    }
}
