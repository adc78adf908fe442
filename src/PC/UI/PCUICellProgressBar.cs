/*
 * Shows a value on a slider and tints its fill image with one of three serialized colours
 * depending on how full it is. Setup sets the range and then goes through RefreshValue, so the
 * colour is recomputed on every value change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUICellProgressBar : MonoBehaviour
    {
        [SerializeField]
        private Slider Slider;

        [SerializeField]
        private Image SliderFill;

        [SerializeField]
        private Color FullColor;

        [SerializeField]
        private Color HalfColor;

        [SerializeField]
        private Color EmptyColor;

        public void Setup(float minValue, float maxValue, float value)
        {
            Slider.minValue = minValue;
            Slider.maxValue = maxValue;
            RefreshValue(value);
        }

        public void RefreshValue(float value)
        {
            Slider.value = value;
            SetSliderColor();
        }

        private void SetSliderColor()
        {
            // Thresholds are fractions of maxValue only, ignoring minValue: with max 10, a value
            // of 7 gets FullColor, 5 gets HalfColor and 3 gets EmptyColor, while exactly 6.6 falls
            // to the lower band because the test is strict.
            if (Slider.value > Slider.maxValue * 0.66)
            {
                SliderFill.color = FullColor;
            }
            else if (Slider.value > Slider.maxValue * 0.33)
            {
                SliderFill.color = HalfColor;
            }
            else
            {
                SliderFill.color = EmptyColor;
            }
        }
    }
}
