using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// A skill in the running game, the one a workforce slot can ask for.
    /// </summary>
    public class PCCitizenSkill : ScriptableObject
    {
        public PCCitizenSkillAsset Asset { get; private set; }

        public static PCCitizenSkill Create(PCCitizenSkillAsset asset)
        {
            var skill = CreateInstance<PCCitizenSkill>();
            skill.name = asset.name;
            skill.Asset = asset;
            return skill;
        }

        public string GetId() => Asset.Data.ID;
    }
}
