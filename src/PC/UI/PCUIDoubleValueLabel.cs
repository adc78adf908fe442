/*
 * Label with a second value text. Both setters do nothing when SecondaryValue is unassigned.
 */
using TMPro;
using UnityEngine;

namespace PC.UI
{
    public class PCUIDoubleValueLabel : PCUIBasicLabel
    {
        [SerializeField]
        private TextMeshProUGUI SecondaryValue;

        public PCUIDoubleValueLabel SetSecondaryValue(string label)
        {
            if (SecondaryValue)
            {
                SecondaryValue.text = label;
                // The secondary text is shown on every set, even for an empty string, unlike
                // SetValue, which hides empty text.
                SetSecondaryValueActive(true);
            }

            return this;
        }

        public PCUIDoubleValueLabel SetSecondaryValueActive(bool active)
        {
            if (SecondaryValue)
            {
                SecondaryValue.gameObject.TrySetActive(active);
            }
            return this;
        }
    }
}
