using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// An ideology tribes can hold, read from data/, with the one it stands against.
    /// </summary>
    public class PCCitizenIdeologyAsset : ScriptableObject
    {
        public string NameKey;
        public string DescriptionKey;
        public Sprite Icon;
        public PCCitizenIdeologyAsset OpposingIdeology;

        public Sprite GetIcon => Icon;

        public string GetLocalizedName() => NameKey.GetTranslationFromId();

        public string GetLocalizedDescription() => DescriptionKey.GetTranslationFromId();
    }
}
