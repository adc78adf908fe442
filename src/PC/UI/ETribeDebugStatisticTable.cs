using System.Collections.Generic;

namespace PC.UI
{
    /// <summary>
    /// List of existing tables for Tribe statistic for debugging
    /// </summary>
    public enum ETribeDebugStatisticTable
    {
        /// <summary>
        /// Implicit values follow declaration order, so any lookup keyed by the numeric value
        /// shifts if members are reordered.
        /// </summary>
        Population,
        CommonCitizens,
        TotalCommonCitizens,
        SickCount,
        IdleCount,
        Relations,
        RelationChanges,
        RelationDestinations,
        RelationsBrackets,
        RelationsDestinationBrackets,
        CollaborationFactor
    }
}
