using System;
using PC.Logistics;

namespace PC.Citizens
{
    /// <summary>
    /// What holds citizens (a shelter, a house...): where they go and an event when one leaves.
    /// </summary>
    public interface ICitizensHolder
    {
        PCLogisticPoint LogisticPoint { get; }

        event Action<ICitizensHolder, PCCitizen> EventCitizenRemoved;
    }
}
