using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// The workers of something that needs them (a building function, a construction...): its
    /// slots per skill, the citizens assigned, their production points and the emergency shift
    /// that extends their work past the work phase. Raises events when citizens come or go and
    /// when its values change.
    /// </summary>
    public class PCCitizenWorkforce : ScriptableObject
    {
        private PCCitizenManager CitizenManager;
        private IWorkforceProvider WorkforceProvider;
        private bool EmergencyShiftEnabled;
        private int EmergencyShiftTicksLeft;
        private PCStructureContentUsageSlots UsageSlots;

        public PCBuildingFunctionAbstract CurrentFunction { get; private set; }

        /// <summary>
        /// Whether the work is done for other structures (a service), not in the workplace alone.
        /// </summary>
        public bool AffectsOtherStructures { get; private set; }
        public readonly List<PCCitizenWorkforceSkillSlots> WorkforceSkillsSlots = new List<PCCitizenWorkforceSkillSlots>();
        public readonly List<PCCitizen> WorkingCitizens = new List<PCCitizen>();
        public PCCitizenTribe PreferredTribe { get; private set; }
        public bool IsEmergencyShiftActive => EmergencyShiftTicksLeft > 0;

        /// <summary>
        /// Whether the workers have this as their workplace, not only as where they work for now.
        /// </summary>
        public bool IsMainCitizenWorkplaceAssigment => WorkingCitizens.All(c => c.Workplace == this);

        public event Action<PCCitizenWorkforce, PCCitizen> EventCitizenAdded;
        public event Action<PCCitizenWorkforce, PCCitizen> EventCitizenRemoved;
        public event Action<PCCitizenWorkforce> EventWorkforceValueChanged;
        public event Action EventNonSerializedUnskilledWorkSlotsChanged;
        public event Action EventNonSerializedEmergencyShiftEnabledChanged;
        public event Action<PCCitizenWorkforce> EventNonSerializedEmergencyShiftStarted;
        public event Action<PCCitizenWorkforce> EventEmergencyShiftFinished;

        /// <summary>
        /// A workforce for the provider with the given number of slots per skill (a null skill:
        /// unskilled slots), all closed; it takes part in the game's schedule from now on.
        /// </summary>
        public static PCCitizenWorkforce Create(PCCitizenManager citizenManager, IWorkforceProvider provider, PCBuildingFunctionAbstract currentFunction,
            bool affectsOtherStructures, IEnumerable<(PCCitizenSkillAsset skill, int slots)> slotsPerSkill)
        {
            var workforce = CreateInstance<PCCitizenWorkforce>();
            workforce.name = "Workforce";
            workforce.CitizenManager = citizenManager;
            workforce.WorkforceProvider = provider;
            workforce.CurrentFunction = currentFunction;
            workforce.AffectsOtherStructures = affectsOtherStructures;
            workforce.UsageSlots = PCStructureContentUsageSlots.Create(provider as PCStructureContent, slotsPerSkill.Sum(s => s.slots));
            foreach (var (skill, slots) in slotsPerSkill)
            {
                workforce.WorkforceSkillsSlots.Add(PCCitizenWorkforceSkillSlots.Create(workforce, skill ? citizenManager.GetSkill(skill) : null, slots));
            }
            citizenManager.RegisterWorkforce(workforce);
            return workforce;
        }

        public bool HasWorkforceProvider => WorkforceProvider != null;

        public IWorkforceProvider GetWorkforceProvider() => WorkforceProvider;

        /// <summary>
        /// The places of its workers at the workplace: who of them is there at work.
        /// </summary>
        public PCStructureContentUsageSlots GetUsageSlots() => UsageSlots;

        /// <summary>
        /// The open slots.
        /// </summary>
        public int GetWorkforceSlots() => WorkforceSkillsSlots.Sum(s => s.OpenedSlotsCount);

        /// <summary>
        /// The citizens assigned, at work or on their way.
        /// </summary>
        public int GetTotalWorkforceCount() => WorkingCitizens.Count;

        public int GetWorkingWorkforceCount() => WorkingCitizens.Count(c => c.IsInWorkplace());

        public int GetIncomingWorkforceCount() => WorkingCitizens.Count(c => c.IsGoingToWorkplace());

        /// <summary>
        /// While the work phase lasts or an emergency shift runs, workers work; otherwise the work stops.
        /// </summary>
        public bool IsWorkStopped => !CitizenManager.ScheduleManager.IsWorkPhase() && !IsEmergencyShiftActive;

        /// <summary>
        /// The points the workers at their place produce: the base points of each and the bonus
        /// of its tribe's level in the skill of its slot.
        /// </summary>
        public int GetCalculatedProductionPoints()
        {
            int points = 0;
            foreach (var slots in WorkforceSkillsSlots)
            {
                foreach (var citizen in slots.AssignedCitizens.Where(c => c.IsInWorkplace()))
                {
                    points += CitizenManager.Defaults.ProductivityPerCitizen;
                    if (slots.Skill && citizen.Tribe.TribeSkills.HasSkill(slots.Skill))
                    {
                        points += citizen.Tribe.GetSkill(slots.Skill.GetId()).GetBonus();
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// The production points over those of the open slots at base productivity; 1 is full productivity.
        /// </summary>
        public float GetProductivity()
        {
            int basePoints = CitizenManager.Defaults.ProductivityPerCitizen * GetWorkforceSlots();
            return basePoints <= 0 ? 0f : (float)GetCalculatedProductionPoints() / basePoints;
        }

        public bool IsEmergencyShiftEnabled
        {
            get => EmergencyShiftEnabled;
            set
            {
                if (EmergencyShiftEnabled == value)
                {
                    return;
                }
                EmergencyShiftEnabled = value;
                if (!value && IsEmergencyShiftActive)
                {
                    FinishEmergencyShift();
                }
                EventNonSerializedEmergencyShiftEnabledChanged?.Invoke();
            }
        }

        public void SetPreferredTribeAndInvokeEventChanged(PCCitizenTribe tribe)
        {
            PreferredTribe = tribe;
            EventWorkforceValueChanged?.Invoke(this);
        }

        /// <summary>
        /// Fills the open slots of the group with idle citizens of the workplace's district: for a
        /// skill those whose tribe has it first, the preferred tribe first.
        /// </summary>
        public void FillSlots(PCCitizenWorkforceSkillSlots slots)
        {
            var candidates = CitizenManager.GetIdleCitizensFor(WorkforceProvider)
                .OrderByDescending(c => slots.Skill && c.Tribe.TribeSkills.HasSkill(slots.Skill))
                .ThenByDescending(c => c.Tribe == PreferredTribe)
                .ToList();
            foreach (var citizen in candidates)
            {
                if (slots.AssignedCitizens.Count >= slots.OpenedSlotsCount)
                {
                    break;
                }
                AddCitizen(citizen, slots);
            }
        }

        public void AddCitizen(PCCitizen citizen, PCCitizenWorkforceSkillSlots slots)
        {
            if (!citizen.IsIdle() || WorkingCitizens.Contains(citizen))
            {
                return;
            }
            WorkingCitizens.Add(citizen);
            slots.Assign(citizen);
            citizen.SetWorkplace(this);
            EventCitizenAdded?.Invoke(this, citizen);
            EventWorkforceValueChanged?.Invoke(this);
            CitizenManager.OnCitizenAssignmentChanged(citizen);
        }

        public void RemoveCitizen(PCCitizen citizen)
        {
            if (!WorkingCitizens.Remove(citizen))
            {
                return;
            }
            foreach (var slots in WorkforceSkillsSlots)
            {
                slots.Unassign(citizen);
            }
            citizen.SetWorkplace(null);
            UsageSlots.RemoveUser(citizen);
            EventCitizenRemoved?.Invoke(this, citizen);
            EventWorkforceValueChanged?.Invoke(this);
            CitizenManager.OnCitizenAssignmentChanged(citizen);
        }

        public void RaiseSlotsChanged(PCCitizenWorkforceSkillSlots slots)
        {
            if (!slots.Skill)
            {
                EventNonSerializedUnskilledWorkSlotsChanged?.Invoke();
            }
            EventWorkforceValueChanged?.Invoke(this);
        }

        /// <summary>
        /// Starts the emergency shift, if enabled, for the given ticks past the work phase.
        /// </summary>
        public void OnWorkPhaseEnded(int emergencyShiftTicks)
        {
            if (EmergencyShiftEnabled && emergencyShiftTicks > 0 && WorkingCitizens.Count > 0)
            {
                EmergencyShiftTicksLeft = emergencyShiftTicks;
                EventNonSerializedEmergencyShiftStarted?.Invoke(this);
            }
        }

        /// <summary>
        /// A tick: the emergency shift runs down, and the workers at work use their places while
        /// the others leave them.
        /// </summary>
        public void OnTick()
        {
            if (IsEmergencyShiftActive && --EmergencyShiftTicksLeft == 0)
            {
                FinishEmergencyShift();
            }
            foreach (var citizen in WorkingCitizens)
            {
                if (citizen.IsInWorkplace())
                {
                    UsageSlots.SetUserActive(citizen);
                }
                else
                {
                    UsageSlots.RemoveUser(citizen);
                }
            }
        }

        private void FinishEmergencyShift()
        {
            EmergencyShiftTicksLeft = 0;
            EventEmergencyShiftFinished?.Invoke(this);
        }
    }
}
