using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The slots of a workforce for one skill (none: unskilled work): how many there are, how
    /// many are open to be filled and the citizens assigned to them.
    /// </summary>
    public class PCCitizenWorkforceSkillSlots : ScriptableObject
    {
        public PCCitizenWorkforce Workforce { get; private set; }
        public PCCitizenSkill Skill { get; private set; }
        public int MaxSlotsCount { get; private set; }
        public int OpenedSlotsCount { get; private set; }
        public readonly List<PCCitizen> AssignedCitizens = new List<PCCitizen>();

        public event Action<PCCitizenWorkforceSkillSlots> EventCitizenAssignmentChanged;

        public static PCCitizenWorkforceSkillSlots Create(PCCitizenWorkforce workforce, PCCitizenSkill skill, int maxSlotsCount)
        {
            var slots = CreateInstance<PCCitizenWorkforceSkillSlots>();
            slots.name = skill ? skill.name : "Unskilled";
            slots.Workforce = workforce;
            slots.Skill = skill;
            slots.MaxSlotsCount = maxSlotsCount;
            return slots;
        }

        /// <summary>
        /// How many of the given number of closed slots can be opened.
        /// </summary>
        public int GetPossibleSlotsCountToOpen(int maxCount) => Mathf.Clamp(MaxSlotsCount - OpenedSlotsCount, 0, maxCount);

        /// <summary>
        /// Opens slots and fills them with idle citizens, those with the skill first.
        /// </summary>
        public void OpenSlots(int count)
        {
            OpenedSlotsCount = Mathf.Min(MaxSlotsCount, OpenedSlotsCount + Mathf.Max(0, count));
            Workforce.FillSlots(this);
            Workforce.RaiseSlotsChanged(this);
        }

        /// <summary>
        /// Closes slots, sending away the citizens of the slots closed, the last assigned first.
        /// </summary>
        public void CloseSlots(int count)
        {
            OpenedSlotsCount = Mathf.Max(0, OpenedSlotsCount - Mathf.Max(0, count));
            while (AssignedCitizens.Count > OpenedSlotsCount)
            {
                Workforce.RemoveCitizen(AssignedCitizens[AssignedCitizens.Count - 1]);
            }
            Workforce.RaiseSlotsChanged(this);
        }

        public void Assign(PCCitizen citizen)
        {
            AssignedCitizens.Add(citizen);
            EventCitizenAssignmentChanged?.Invoke(this);
        }

        public bool Unassign(PCCitizen citizen)
        {
            if (!AssignedCitizens.Remove(citizen))
            {
                return false;
            }
            EventCitizenAssignmentChanged?.Invoke(this);
            return true;
        }
    }
}
