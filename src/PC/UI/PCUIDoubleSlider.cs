/*
 * Draws two overlaid sliders that compare a current value (main) with a changed value (secondary).
 * It also draws a bonus area, bracket bars, a suggested-range bracket, a marker and a
 * current-value marker. SetupSliders is the entry point and runs these steps in order: store the
 * values, order the two sliders, add the bonus, place the value marker, then rebuild the bars.
 * That order matters, because the bonus is added to the secondary slider before the marker reads
 * it. Every position is written as a normalized anchor, so values are placed as if they lie
 * between 0 and 1, whatever minValue and maxValue are.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIDoubleSlider : PCUIView
    {
        [SerializeField] private Image SliderIcon = default;
        
        [SerializeField] private Slider MainSlider = default;
        [SerializeField] private Image MainSliderFill = default;
        [SerializeField] private Slider SecondarySlider = default;
        [SerializeField] private Image SecondarySliderFill = default;
        [SerializeField] private RectTransform BarPrefab = default;
        [SerializeField] private RectTransform BarsRoot = default;
        [SerializeField] private RectTransform Marker = default;
        [SerializeField] private Image MarkerVisualization = default;
        [SerializeField] private Image SuggestedAreaBrackets = default;
        [SerializeField] private RectTransform BonusValuePresentation = default;
        [SerializeField] private Image BonusValueInterior = default;
        [SerializeField] private Image BonusValueOutline = default;
        [SerializeField] private Image CurrentValueMarker = default;

        /// <summary>
        /// These keep the raw inputs of the last SetupSliders call, unswapped. SetupBonusArea reads
        /// them, not the slider values.
        /// </summary>
        private float MainSliderValue;
        private float SecondarySliderValue;
        
        private List<RectTransform> Bars = new List<RectTransform>();
        private Vector2 ValueIncreaseFillScale = new Vector2(1, 1);
        /// <summary>
        /// A negative x scale mirrors the secondary fill when a decrease is shown.
        /// </summary>
        private Vector2 ValueDecreaseFillScale = new Vector2(-1, 1);
        private bool ShowingValueIncrease;

        public PCUIDoubleSlider SetupSliders(
            float mainSliderValue = 0, float secondarySliderValue = 0,
            float maxValue = 1, float minValue = 0, float bonusValue = 0)
        {
            // With no brackets, SetupBars removes earlier bars and hides the prefab.
            float[] brackets = new float[] {};
            return SetupSliders(
                brackets, mainSliderValue, 
                secondarySliderValue, maxValue, minValue, bonusValue);
        }
        
        public PCUIDoubleSlider SetupSliders(
            float[] brackets, 
            float mainSliderValue = 0, float secondarySliderValue = 0,
            float maxValue = 1, float minValue = 0, float bonusValue = 0,
            bool checkIfSecondaryIsZero = true)
        {
            MainSliderValue = mainSliderValue;
            SecondarySliderValue = secondarySliderValue;
        
            MainSlider.maxValue = maxValue;
            MainSlider.minValue = minValue;
            MainSlider.SetValueWithoutNotify(mainSliderValue);
            SecondarySlider.maxValue = maxValue;
            SecondarySlider.minValue = minValue;
            SecondarySlider.SetValueWithoutNotify(secondarySliderValue);

            MainSlider.wholeNumbers = false;
            SecondarySlider.wholeNumbers = false;
        
            // The ordering step must come before the bonus step, which adds to the secondary
            // slider value.
            SetSliderRelation(checkIfSecondaryIsZero);
            SetupBonusArea(bonusValue, checkIfSecondaryIsZero);
            SetCurrentValueMarker();
            SetupBars(brackets);

            return this;
        }

        /// <summary>
        /// If checking is on and the secondary value is 0, nothing changes and ShowingValueIncrease
        /// keeps its previous value. Otherwise a lower or equal secondary value is swapped in. For
        /// example, main 0.6 and secondary 0.4 become main 0.4 and secondary 0.6, with a mirrored
        /// fill at half alpha.
        /// </summary>
        private void SetSliderRelation(bool checkIfSecondaryIsZero = true)
        {
            if (checkIfSecondaryIsZero && SecondarySlider.value == 0)
            {
                return;
            }
            
            if (SecondarySlider.value > MainSlider.value)
            {
                ShowingValueIncrease = true;
                SecondarySliderFill.rectTransform.localScale = ValueIncreaseFillScale;
                SecondarySliderFill.SetAlpha(1);
            }
            else
            {
                SwitchSliderValues();
                
                ShowingValueIncrease = false;
                SecondarySliderFill.rectTransform.localScale = ValueDecreaseFillScale;
                SecondarySliderFill.SetAlpha(0.5f);
            }
        }

        /// <summary>
        /// The marker follows the new value. After an increase it sits at the secondary value,
        /// which already includes the bonus. After a decrease, the swap has put the new value in
        /// the main slider. For example, main 0.3, secondary 0.5 and bonus 0.1 place it at 0.6.
        /// </summary>
        private void SetCurrentValueMarker()
        {
            float anchorValue = MainSlider.value;
            if (SecondarySlider.value > MainSlider.value && ShowingValueIncrease == true)
            {
                anchorValue = SecondarySlider.value;
            }

            var rectTransform = CurrentValueMarker.GetComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(anchorValue, 0);
            rectTransform.anchorMax = new Vector2(anchorValue, 1);
            // The marker is 2 units wide and extends 4 units beyond its parent's height.
            rectTransform.sizeDelta = new Vector2(2,4);
        }

        /// <summary>
        /// Assigning Slider.value fires onValueChanged, unlike the SetValueWithoutNotify calls in
        /// SetupSliders.
        /// </summary>
        private void SwitchSliderValues()
        {
            float tmp = MainSlider.value;
            MainSlider.value = SecondarySlider.value;
            SecondarySlider.value = tmp;
        }

        public void SetupBonusArea(float bonusValue, bool checkIfSecondaryIsZero)
        {
            // Only a negative bonus hides the area. A bonus of 0, the default, shows a zero-width
            // area.
            if (bonusValue < 0)
            {
                BonusValuePresentation.gameObject.SetActive(false);
                return;
            }

            // Uses the cached inputs, so after a decrease swap the area starts at the new lower
            // value. For example, inputs of 0.6 and 0.4 give a start of 0.4.
            float start = 
                checkIfSecondaryIsZero && SecondarySliderValue == 0
                ? MainSliderValue
                : SecondarySliderValue;
            
            BonusValuePresentation.anchorMin = new Vector2(start, 0);
            // Only the end is clamped to 1. The start is not clamped.
            BonusValuePresentation.anchorMax = new Vector2(Mathf.Min(1, start+bonusValue), 1);
            BonusValuePresentation.anchoredPosition = new Vector2(0, 0);
            // The slider clamps the sum to maxValue. The assignment also fires onValueChanged.
            SecondarySlider.value += bonusValue;
            BonusValuePresentation.gameObject.SetActive(true);
        }

        /// <summary>
        /// Bars from earlier calls are removed here, so calling this again replaces the bars.
        /// </summary>
        public void SetupBars(float[] brackets)
        {
            foreach (RectTransform oldBar in Bars)
            {
                Destroy(oldBar.gameObject);
            }
            Bars.Clear();

            // With no brackets, the earlier bars are still cleared and the prefab stays hidden.
            if (brackets.Length == 0)
            {
                BarPrefab.gameObject.SetActive(false);
                return;
            }
            
            for (int i = 0; i < brackets.Length; i++)
            {
                // The prefab itself is deactivated after each setup, so every copy is switched on
                // explicitly.
                RectTransform bar = Instantiate(BarPrefab, BarsRoot);
                bar.gameObject.SetActive(true);
                Bars.Add(bar);
                
                // Each bracket value is a 0 to 1 anchor that draws a zero-width vertical bar at
                // that fraction of the width.
                bar.anchorMin = new Vector2(brackets[i], 0);
                bar.anchorMax = new Vector2(brackets[i], 1);
                bar.anchoredPosition = new Vector2(0, 0);
            }

            BarPrefab.gameObject.SetActive(false);
        }

        public void SetIcon(Sprite sprite, float alpha = -1)
        {
            SliderIcon.sprite = sprite;
            SliderIcon.gameObject.SetActive(true);
            
            // An alpha of -1 leaves the icon's current alpha unchanged.
            if (alpha != -1)
            {
                SliderIcon.SetAlpha(alpha);
            }
        }

        public void HideIcon()
        {
            SliderIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// The bracket spans startValue to endValue as fractions of the width and extends 16 units
        /// beyond the parent's height.
        /// </summary>
        public void SetupBrackets(float startValue, float endValue)
        {
            SuggestedAreaBrackets.gameObject.SetActive(true);
            
            var rectTransform = SuggestedAreaBrackets.GetComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(startValue, 0);
            rectTransform.anchorMax = new Vector2(endValue, 1);
            rectTransform.anchoredPosition = new Vector2(0, 0);
            rectTransform.sizeDelta = new Vector2(0, 16);
        }

        public void HideBrackets()
        {
            SuggestedAreaBrackets.gameObject.SetActive(false);
        }
    
        public void SetColors(Color main, Color secondary, Color marker)
        {
            // Przy aktualnym layoucie wybrane kolory elementów zakładają użycie takiej samej przeźroczystości (nie jest
            // to wymagane, ale nie da się skasować broszki w inspektorze więc ta operacja i tak odbędzie się w tle).
            main.a = MainSliderFill.color.a;
            // From here on, main carries the fill's alpha, so the brackets and the bonus outline
            // share that alpha.
            MainSliderFill.color = main;
            secondary.a = SecondarySliderFill.color.a;
            SecondarySliderFill.color = secondary;
            MarkerVisualization.color = marker;
            SuggestedAreaBrackets.color = main;

            // The bonus interior uses the main color at half brightness. For example, (0.8, 0.4,
            // 0.2) becomes (0.4, 0.2, 0.1).
            Color outlineDarkerColor = new Color(main.r * 0.5f, main.g * 0.5f, main.b * 0.5f, main.a);
            BonusValueInterior.color = outlineDarkerColor;
            BonusValueOutline.color = main;
        }

        public void SetupMarker(float value)
        {
            // A negative value hides the marker. Any other value is used directly as a 0 to 1
            // anchor.
            if (value < 0)
            {
                Marker.gameObject.SetActive(false);
                return;
            }
            
            Marker.gameObject.SetActive(true);
            Marker.anchorMin = new Vector2(value, 0);
            Marker.anchorMax = new Vector2(value, 1);
            Marker.anchoredPosition = new Vector2(0, 0);
        }
    }
}
