using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// One need of one citizen: how well it is met now, from 0 (not at all) to 1.
    /// </summary>
    public class PCCitizenNeedInstance
    {
        public PCCitizen Owner { get; }
        public PCCitizenNeedAsset Asset { get; }
        public float Value { get; private set; }

        public PCCitizenNeedInstance(PCCitizen owner, PCCitizenNeedAsset asset)
        {
            Owner = owner;
            Asset = asset;
            Value = Mathf.Clamp01(asset.Data.InitialValue);
        }

        public void Change(float amount) => Value = Mathf.Clamp01(Value + amount);
    }
}
