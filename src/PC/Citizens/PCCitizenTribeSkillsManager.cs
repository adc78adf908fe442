using System;
using System.Collections.Generic;
using System.Linq;

namespace PC.Citizens
{
    /// <summary>
    /// The skills of a tribe and the skill points it has to learn new ones or raise their level.
    /// </summary>
    public class PCCitizenTribeSkillsManager
    {
        private readonly PCCitizenManager CitizenManager;

        public readonly List<PCCitizenSkillInstance> Skills = new List<PCCitizenSkillInstance>();
        public int SkillPoints { get; private set; }

        public event Action SkillPointsCountChangedAction;
        public event Action SkillLevelChangedAction;

        public PCCitizenTribeSkillsManager(PCCitizenTribe tribe, PCCitizenManager citizenManager)
        {
            CitizenManager = citizenManager;
            SkillPoints = tribe.Asset.Data.StartingSkillPoints;
            foreach (var asset in tribe.Asset.StartingSkills.Where(s => s))
            {
                Skills.Add(PCCitizenSkillInstance.Create(citizenManager.GetSkill(asset), 1));
            }
        }

        public bool HasSkill(PCCitizenSkill skill) => skill && Skills.Any(s => s.GetSkill() == skill);

        public void AddSkillPoints(int points)
        {
            SkillPoints += points;
            SkillPointsCountChangedAction?.Invoke();
        }

        /// <summary>
        /// Raises the skill a level for a point, if the tribe has one and the skill is not at its top level.
        /// </summary>
        public bool ImproveSkill(PCCitizenSkillInstance skill)
        {
            if (SkillPoints <= 0 || !Skills.Contains(skill) || skill.GetLevel() >= skill.GetMaxLevel())
            {
                return false;
            }
            skill.IncreaseLevel();
            SpendPoint();
            return true;
        }

        /// <summary>
        /// Learns the skill at level 1 for a point, if the tribe has one and lacks the skill.
        /// </summary>
        public bool AddNewSkillUsingPoints(PCCitizenSkill skill)
        {
            if (SkillPoints <= 0 || !skill || HasSkill(skill))
            {
                return false;
            }
            Skills.Add(PCCitizenSkillInstance.Create(skill, 1));
            SpendPoint();
            return true;
        }

        private void SpendPoint()
        {
            SkillPoints--;
            SkillPointsCountChangedAction?.Invoke();
            SkillLevelChangedAction?.Invoke();
            CitizenManager.GetState().RaiseSkillLevelChanged();
        }
    }
}
