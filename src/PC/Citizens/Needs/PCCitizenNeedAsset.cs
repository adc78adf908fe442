using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// A need citizens have (food, rest...), read from data/.
    /// </summary>
    public class PCCitizenNeedAsset : ScriptableObject
    {
        public PCDataCitizenNeedsTuple Data = new PCDataCitizenNeedsTuple();
        public Sprite Icon;

        public Sprite GetIcon => Icon;
    }
}
