using System;
using System.Collections.Generic;
using PC.Positions;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The citizens of the running game, with the events raised when citizens are born, die, are
    /// assigned, get sick or start a move, and when the counts and skill levels change.
    /// </summary>
    public class PCCitizenManagerState : ScriptableObject
    {
        public readonly List<PCCitizen> Citizens = new List<PCCitizen>();
        public int NextCitizenID;

        /// <summary>
        /// Whether buildings drop the death status of their citizens on their own; off once the
        /// player has looked at the deaths.
        /// </summary>
        public bool CanAutoRemoveDeathStatusInBuildings = true;

        public event Action<PCCitizen> EventCitizenBorn;
        public event Action<PCCitizen> EventCitizenDied;
        public event Action<PCCitizen> EventCitizenAssignmentChanged;
        public event Action<PCCitizen, PCAbstractPositionChangeCommand> EventCitizenPositionChangeStarted;

        /// <summary>
        /// A citizen sets out to use a place of a structure (a service's visitor).
        /// </summary>
        public event Action<PCStructureContentUsageSlots, PCCitizen> EventCitizenVisitStarted;
        public event Action EventTotalCitizenCountChanged;
        public event Action EventFreeCitizenCountChanged;
        public event Action EventSickCitizenChanged;
        public event Action EventSkillLevelChanged;

        /// <summary>
        /// Raised with the tribe of a citizen who got or lost a status.
        /// </summary>
        public event Action<PCCitizenTribe> EventCitizenStatusChanged;

        public void RaiseCitizenBorn(PCCitizen citizen)
        {
            EventCitizenBorn?.Invoke(citizen);
            EventTotalCitizenCountChanged?.Invoke();
            EventFreeCitizenCountChanged?.Invoke();
        }

        public void RaiseCitizenDied(PCCitizen citizen)
        {
            EventCitizenDied?.Invoke(citizen);
            EventTotalCitizenCountChanged?.Invoke();
            EventFreeCitizenCountChanged?.Invoke();
        }

        public void RaiseCitizenAssignmentChanged(PCCitizen citizen)
        {
            EventCitizenAssignmentChanged?.Invoke(citizen);
            EventFreeCitizenCountChanged?.Invoke();
        }

        public void RaiseCitizenPositionChangeStarted(PCCitizen citizen, PCAbstractPositionChangeCommand command) =>
            EventCitizenPositionChangeStarted?.Invoke(citizen, command);

        public void RaiseCitizenVisitStarted(PCStructureContentUsageSlots usageSlots, PCCitizen citizen) =>
            EventCitizenVisitStarted?.Invoke(usageSlots, citizen);

        public void RaiseSickCitizenChanged() => EventSickCitizenChanged?.Invoke();

        public void RaiseSkillLevelChanged() => EventSkillLevelChanged?.Invoke();

        public void RaiseCitizenStatusChanged(PCCitizenTribe tribe) => EventCitizenStatusChanged?.Invoke(tribe);
    }
}
