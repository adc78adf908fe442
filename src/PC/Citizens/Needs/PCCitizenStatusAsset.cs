using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// A status a citizen can have (hungry, sick...), read from data/.
    /// </summary>
    public class PCCitizenStatusAsset : ScriptableObject
    {
        public PCDataCitizenStatusesTuple Data = new PCDataCitizenStatusesTuple();
        public Sprite Icon;

        public Sprite GetIcon => Icon;
    }
}
