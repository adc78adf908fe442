/*
 * A two-sided slider widget that pushes caller-supplied texts, icons, range, value and tooltip
 * content onto its serialized UI references. SetSideFade highlights one side and dims the other.
 * It compares against the slider's current maxValue, so the range should be set before fading.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;

namespace PC.UI
{
	public class PCUIBasicDoubleValueSlider : SerializedMonoBehaviour
    {
        [SerializeField]
        private Slider Slider = default;
        [SerializeField]
        private TextMeshProUGUI LeftText = default;
        [SerializeField]
        private TextMeshProUGUI RightText = default;
        [SerializeField]
        private Image LeftIcon = default;
        [SerializeField]
        private Image RightIcon = default;
        [SerializeField]
        private CanvasGroup LeftGroup = default;
        [SerializeField]
        private CanvasGroup RightGroup = default;
        [SerializeField]
        private VM.VMFixedTooltip Tooltip = default;
        
        public void SetTexts(string leftSideText, string rightSideText)
        {
            LeftText.text = leftSideText;
            RightText.text = rightSideText;
        }

        public void SetIcons(Sprite leftSideIcon, Sprite rightSideIcon)
        {
            LeftIcon.sprite = leftSideIcon;
            RightIcon.sprite = rightSideIcon;
        }

        public void SetSlider(int minValue, int maxValue)
        {
            Slider.minValue = minValue;
            Slider.maxValue = maxValue;
        }

        public void SetSliderValue(int value)
        {
            Slider.value = value;
        }
        
        public void SetSideFade(float value)
        {
            // The split point is half of maxValue measured from zero; minValue is ignored. Only a
            // value strictly above it favours the right side. For example, with maxValue 10, a
            // value of 6 gives left 0.2 and right 1, while a value of 5 keeps the left side fully
            // visible.
            if (value > Slider.maxValue / 2)
            {
                LeftGroup.alpha = 0.2f;
                RightGroup.alpha =  1;
            }
            else
            {
                LeftGroup.alpha = 1;
                RightGroup.alpha = 0.2f;
            }
        }

        public void SetTooltip(string title = "", string additionalInfo = "", string header = "", string description = "")
        {
            // The tooltip content is fetched as VMDescriptiveTooltipContent on every call. Any
            // argument the caller omits is passed on as an empty string.
            Tooltip.Content<VMDescriptiveTooltipContent>().Setup(title, additionalInfo, header, description);
        }
	}
}
