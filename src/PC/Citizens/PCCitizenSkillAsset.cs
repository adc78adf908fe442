using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// A skill tribes can learn, read from data/.
    /// </summary>
    public class PCCitizenSkillAsset : ScriptableObject
    {
        public PCDataCitizenSkillsTuple Data = new PCDataCitizenSkillsTuple();
        public Sprite Icon;

        public Sprite GetIcon => Icon;

        public string GetLocalizedName() => Data.NameKey.GetTranslationFromId();

        public string GetLocalizedDescription() => Data.DescriptionKey.GetTranslationFromId();
    }
}
