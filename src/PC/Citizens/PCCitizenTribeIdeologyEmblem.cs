using System.Collections.Generic;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// A tribe's emblem: its colours, its sign and the icons of its ideologies.
    /// </summary>
    public class PCCitizenTribeIdeologyEmblem
    {
        public PCCitizenTribe GetTribe { get; }

        public PCCitizenTribeIdeologyEmblem(PCCitizenTribe tribe)
        {
            GetTribe = tribe;
        }

        public Color GetBackgroundColor => GetTribe.MainColor;
        public Color GetAttributeColor => GetTribe.Asset.AttributeColor;
        public Sprite GetEmblemIcon => GetTribe.Asset.EmblemIcon;

        /// <summary>
        /// The icons of the main and the secondary ideology, those the tribe holds.
        /// </summary>
        public List<Sprite> GetAttributes
        {
            get
            {
                var attributes = new List<Sprite>();
                foreach (var ideology in new[] { GetTribe.GetMainIdeology(), GetTribe.GetSecondaryIdeology() })
                {
                    if (ideology != null)
                    {
                        attributes.Add(ideology.GetIcon());
                    }
                }
                return attributes;
            }
        }
    }
}
