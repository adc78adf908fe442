/*
 * Extends the basic toggle so that its canvas group alpha and checkmark background color follow
 * the on state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUICheckmarkToggle : PCUIBasicToggle
    {
        [SerializeField] private CanvasGroup CanvasGroup;
        [SerializeField] private Image CheckmarkBackground;

        protected override void OnValueChanged(bool isOn)
        {
            base.OnValueChanged(isOn);
            SetVisualisation(isOn);
        }

        public void SetVisualisation(bool isOn)
        {
            CanvasGroup.alpha = isOn ? 1 : .5f;
            CheckmarkBackground.color = isOn ? Color.green : Color.white;
        }

        public override void OnEnable()
        {
            // Syncs the visuals with the current value on enable, because changes made through
            // SetValueWithoutAction skip OnValueChanged.
            SetVisualisation(this.Toggle.isOn);
            base.OnEnable();
        }
    }
}
