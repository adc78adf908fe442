/*
 * Pairs an ideology with a tribe's strength in it and forwards the icon, localized name and
 * description from the ideology's asset.
 */
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// How strongly a tribe holds an ideology: level 1 or 2.
    /// </summary>
    public class PCCitizenIdeologyInstance
    {
        public PCCitizenIdeology Ideology { get; }
        public int Value { get; }

        public PCCitizenIdeologyInstance(PCCitizenIdeology ideology, int value)
        {
            Ideology = ideology;
            // The value is stored as given; no range is enforced here.
            Value = value;
        }

        public Sprite GetIcon() => Ideology.Asset.GetIcon;

        public string GetName() => Ideology.Asset.GetLocalizedName();

        public string GetDescription() => Ideology.Asset.GetLocalizedDescription();
    }
}
