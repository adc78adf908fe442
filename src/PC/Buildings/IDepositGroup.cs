using System;
using System.Collections.Generic;

namespace PC.Buildings
{
    /// <summary>
    /// A scavenge area: the deposits chosen in it, their resources, the workers that can gather
    /// from it, its warnings, and its events.
    /// </summary>
    public interface IDepositGroup
    {
        PCDepositGroup.AreaData SelectedArea { get; }
        List<PCBuildingInstance> SelectedBuildings { get; }
        IEnumerable<PCBuildingInstance> CoveredBuildings { get; }
        List<PCDepositGroup.ResourceData> Resources { get; }
        bool IsSelectable { get; }
        int TotalSlotsCount { get; }
        int CurrentWorkersCount { get; }

        event Action<IDepositGroup> EventGroupDisposed;
        event Action<IDepositGroup> EventDepositDisposed;
        event Action<IDepositGroup, PCBuildingInstance> EventBuildingRemoved;
        event Action<PCDepositGroup> EventWorkersCountChanged;
        event Action<PCDepositGroup> EventCurrentWorkersCountChanged;

        IReadOnlyCollection<PCStructureStateData.StructureState> GetCurrentStates();

        void Dispose();
    }
}
