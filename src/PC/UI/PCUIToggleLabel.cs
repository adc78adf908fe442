/*
 * Label holding a toggle. Initialize must be called first to subscribe; after that every toggle
 * change is reported through OnValueChangedAction. A change also sets the title and value text to
 * full opacity when on and half opacity when off.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIToggleLabel : PCUIBasicLabel
    {
        [SerializeField]
        private Toggle MyToggle;

        [SerializeField]
        private TextMeshProUGUI NeedValueText;

        [HideInInspector]
        public Action<PCUIToggleLabel, bool> OnValueChangedAction;

        private Color SavedTextColor;

        public Toggle Toggle => MyToggle;

        public virtual void Initialize()
        {
            // Each call adds both listeners again, so calling Initialize twice makes every change
            // fire twice.
            MyToggle.onValueChanged.AddListener(OnValueChanged);
            MyToggle.onValueChanged.AddListener(SwitchIsOn);
        }

        private void SwitchIsOn(bool active)
        {
            float alpha = active ? 1f : 0.5f;

            // Keeps the title's RGB and changes only alpha, giving 0.5 when off; without a Title
            // both texts become opaque white whatever the state.
            Color newColor = Title ? new Color(Title.color.r, Title.color.g, Title.color.b, alpha) : Color.white;
            SetTitleColor(newColor);
            SetValueColor(newColor);
        }

        private void OnValueChanged(bool isOn)
        {
            OnValueChangedAction?.Invoke(this, isOn);
        }

        public bool IsSelected()
        {
            return Toggle.isOn;
        }

        public PCUIBasicLabel SetNeedValue(string label)
        {
            if (NeedValueText)
            {
                NeedValueText.text = label;
            }

            return this;
        }
    }
}
