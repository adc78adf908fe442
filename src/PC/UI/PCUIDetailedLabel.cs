/*
 * Label with a second icon whose sprite and color can be set; unlike the base setters, both
 * require SecondaryIcon to be assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIDetailedLabel : PCUIBasicLabel
    {
        [SerializeField]
        private Image SecondaryIcon;

        public PCUIDetailedLabel SetSecondaryIcon(Sprite sprite)
        {
            SecondaryIcon.sprite = sprite;

            return this;
        }

        public PCUIDetailedLabel SetSecondaryIconColor(Color color)
        {
            SecondaryIcon.color = color;

            return this;
        }
    }
}
