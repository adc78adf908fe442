/*
 * Fluent helpers for one UI label built from an optional title, value text, icon, background,
 * extra indicator and fixed tooltip. Each setter returns the label so calls can be chained, and
 * most do nothing when their serialized part is unassigned. SetValue passes text through a
 * per-label lookup filled by SetValueConvertString, so a raw value can be displayed as a different
 * string. It also hides the value object when the text is null or empty.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;

namespace PC.UI
{
    public class PCUIBasicLabel : MonoBehaviour
    {
        /// <summary>
        /// Maps a raw value string to the text actually displayed; entries stay for the label's
        /// lifetime and are read by SetValueValue.
        /// </summary>
        private Dictionary<string, string> ValueConvertStringsDictionary = new Dictionary<string, string>();

        [SerializeField]
        public VMFixedTooltip FixedTooltip;

        [SerializeField]
        protected TextMeshProUGUI Title;

        [SerializeField]
        private TextMeshProUGUI Value;

        [SerializeField]
        private Image Icon;

        [SerializeField]
        private Image Background;

        [SerializeField]
        private GameObject AdditionalIndicator;

        public TextMeshProUGUI GetValue
        {
            get
            {
                return Value;
            }
        }
        public Image GetIcon { get { return Icon; } }

        public PCUIBasicLabel Set(string label, string value)
        {
            SetTitle(label);
            SetValue(value);
            return this;
        }

        public PCUIBasicLabel SetAdditionalIndicator(bool active)
        {
            if (AdditionalIndicator)
            {
                AdditionalIndicator.TrySetActive(active);
            }

            return this;
        }

        public PCUIBasicLabel SetTitle(string label)
        {
            if (Title)
            {
                Title.text = label;
            }

            return this;
        }

        public PCUIBasicLabel SetTitleColor(Color color)
        {
            if (Title)
            {
                Title.color = color;
            }

            return this;
        }

        public PCUIBasicLabel SetIcon(Sprite icon)
        {
            if (Icon)
            {
                // The sprite is reassigned only when it differs, and the icon object is shown only
                // when a sprite is given, so passing null hides it.
                if (Icon.sprite != icon)
                {
                    Icon.sprite = icon;
                }
                Icon.gameObject.TrySetActive(icon != null);
            }

            return this;
        }

        public PCUIBasicLabel SetIconColor(Color color)
        {
            if (Icon)
            {
                Icon.color = color;
            }

            return this;
        }

        public PCUIBasicLabel SetIconActive(bool active)
        {
            // Requires Icon to be assigned in the inspector, as there is no presence check here.
            Icon.gameObject.TrySetActive(active);

            return this;
        }

        /// <summary>
        /// The bold flag always picks Bold or Normal, so omitting it clears an earlier bold style.
        /// </summary>
        public PCUIBasicLabel SetValue(string value, bool disableIfEmpty = false, bool bold = false)
        {
            if (Value)
            {
                SetValueValue(value);
                Value.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            }
            // Runs even when Value is unassigned, in which case SetValueActive does nothing; null
            // or empty text hides the value object.
            SetValueActive(!string.IsNullOrEmpty(value));

            return this;
        }

        public PCUIBasicLabel SetValueActive(bool active)
        {
            if (Value)
            {
                Value.gameObject.TrySetActive(active);
            }
            return this;
        }

        public PCUIBasicLabel SetValueColor(Color color)
        {
            if (Value)
            {
                Value.color = color;
            }

            return this;
        }

        private PCUIBasicLabel SetValueValue(string value)
        {
            if (Value)
            {
                // After SetValueConvertString("0", "None"), SetValue("0") displays "None"; values
                // with no entry, and null, are shown as passed.
                string result = ValueConvertStringsDictionary != null && value != null && ValueConvertStringsDictionary.ContainsKey(value) ? ValueConvertStringsDictionary[value] : value;
                // Text is assigned only when it differs from what is already shown.
                if (!Value.text.Equals(result))
                {
                    Value.text = result;
                }
            }

            return this;
        }

        public PCUIBasicLabel SetValueConvertString(string value, string finalString)
        {
            if (ValueConvertStringsDictionary == null)
            {
                ValueConvertStringsDictionary = new Dictionary<string, string>();
            }
            // Registering the same value again overwrites its display string instead of throwing
            // on a duplicate key.
            if (ValueConvertStringsDictionary.ContainsKey(value))
            {
                ValueConvertStringsDictionary[value] = finalString;
            }
            else
            {
                ValueConvertStringsDictionary.Add(value, finalString);
            }
            return this;
        }

        public PCUIBasicLabel SetTooltip(string tooltipText)
        {
            // Text is applied only when FixedTooltip.Content() evaluates as true; FixedTooltip
            // itself is not checked, so it must be assigned.
            if (FixedTooltip.Content())
            {
                FixedTooltip.SetText(tooltipText);
                FixedTooltip.SetTextInGame();
            }

            return this;
        }

        public PCUIBasicLabel SetBackgroundColor(Color backgroundColor)
        {
            if (Background)
            {
                Background.color = backgroundColor;
            }

            return this;
        }

        public void RefreshLayout()
        {
            // Rebuilds this label's layout at once, so size changes from the setters take effect
            // in the same frame; the cast requires the label to sit on a RectTransform.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
        }
    }
}
