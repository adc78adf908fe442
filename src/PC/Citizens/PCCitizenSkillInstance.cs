/*
 * Holds a tribe's level in one skill, which can rise only up to the skill's maximum, and looks up
 * the matching productivity bonus.
 */
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// A tribe's level in a skill and the productivity bonus that level gives.
    /// </summary>
    public class PCCitizenSkillInstance : ScriptableObject
    {
        private PCCitizenSkill Skill;
        private int Level;

        public static PCCitizenSkillInstance Create(PCCitizenSkill skill, int level)
        {
            var instance = CreateInstance<PCCitizenSkillInstance>();
            instance.name = skill.name;
            instance.Skill = skill;
            instance.Level = level;
            return instance;
        }

        public PCCitizenSkill GetSkill() => Skill;

        public int GetLevel() => Level;

        public int GetMaxLevel() => Skill.Asset.Data.MaxLevel;

        public int GetBonus()
        {
            var bonuses = Skill.Asset.Data.ProductivitySkilBonus;
            // Levels past the bonus list use its last entry, and negative levels use its first;
            // for example, bonuses 0, 5, 10 at level 4 give 10, and an empty list gives 0.
            return bonuses.Count == 0 ? 0 : bonuses[Mathf.Clamp(Level, 0, bonuses.Count - 1)];
        }

        public void IncreaseLevel() => Level = Mathf.Min(Level + 1, GetMaxLevel());
    }
}
