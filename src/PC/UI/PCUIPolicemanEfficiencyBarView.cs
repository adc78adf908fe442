/*
 * Draws a police point's workforce as a row of equal segments, one per slot, opaque for filled
 * slots and transparent for empty ones. Set passes the workforce to SetupBar, which drops the old
 * workforce's callbacks, subscribes to citizen additions and removals, lays out the segments and
 * shows the view. Later citizen changes only recompute opacity, and the callbacks are dropped on
 * disable until Set runs again.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.UI.Audio;
using PC.ViewModels;
using VM.MVVM;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIPolicemanEfficiencyBarView : PCUIView, IView<PCFunctionPolicePointViewModel>
    {
        [SerializeField] private PCUIBasicSlider SliderPrefab;
        [SerializeField] private RectTransform PolicemanEfficiencyBar;
        /// <summary>
        /// The prefab reference itself is kept as segment 0, and clones are appended after it.
        /// </summary>
        private List<PCUIBasicSlider> Sliders = new List<PCUIBasicSlider>();
        private float SingleSliderSize = 0f;
        private PCCitizenWorkforce Workforce { get; set; }
        
        public void Set(PCFunctionPolicePointViewModel viewModel)
        {
            SetupBar(viewModel.PolicePoint?.Workforce);
        }

        private void SetupBar(PCCitizenWorkforce workforce)
        {
            ClearCallbacks();
            Workforce = workforce;
            if (!Sliders.Contains(SliderPrefab))
            {
                Sliders.Add(SliderPrefab);
            }

            // Without a workforce the bar is neither rebuilt nor shown.
            if (!Workforce)
            {
                return;
            }

            // Removing before adding keeps a single subscription when Set is called again with the
            // same workforce.
            Workforce.EventCitizenAdded -= OnEventCitizenChanged;
            Workforce.EventCitizenAdded += OnEventCitizenChanged;

            Workforce.EventCitizenRemoved -= OnEventCitizenChanged;
            Workforce.EventCitizenRemoved += OnEventCitizenChanged;
            
            SetEfficiencySliders();
            
            Show();
        }

        private void SetEfficiencySliders()
        {
            float sliderLeanPos = 0f;
            int workforceSlots = Workforce.GetWorkforceSlots();
            int workforceCount = Workforce.GetTotalWorkforceCount();
            Vector2 deltaSize = PolicemanEfficiencyBar.sizeDelta;
            // A zero bar width falls back to the prefab's width; a bar 300 wide with 4 slots gives
            // segments 75 wide at x 0, 75, 150 and 225.
            float barWidth = deltaSize.x == 0f ? SliderPrefab.SliderRectTransform.sizeDelta.x : deltaSize.x;
            SingleSliderSize = barWidth / workforceSlots;
            int counter = 0;
            
            for (counter = 0; counter < workforceSlots; counter++)
            {
                PCUIBasicSlider slider = GetSlotSlider(counter);
                slider.SetSlider(0, 1);
                slider.SetSliderValue(1);
                // With 4 slots and 3 citizens, segments 0 to 2 are opaque and segment 3 is
                // transparent.
                slider.SetAlpha(counter >= workforceCount ? 0 : 1);
                slider.SetBarVisible(true);
                
                slider.SliderRectTransform.anchoredPosition = new Vector2(sliderLeanPos, 0);
                slider.SliderRectTransform.sizeDelta = new Vector2(SingleSliderSize, 0f);
                slider.gameObject.SetActive(true);
                
                sliderLeanPos += SingleSliderSize;
            }
            
            if (counter > 0 && Sliders.Count() > counter - 1)
            {
                Sliders[counter - 1].SetBarVisible(false);
            }
            
            // Sliders past the slot count, left over from a larger earlier setup, are handed to
            // Deactivate.
            this.Deactivate(Sliders, counter);
        } 
        
        private void RefreshEfficiencySliders()
        {
            int sliderIterator = 0;
            // Only active sliders advance the index, so the alpha lines up with the layout from
            // SetEfficiencySliders.
            foreach (PCUIBasicSlider sliderIteration in Sliders)
            {
                if (sliderIteration.isActiveAndEnabled)
                {
                    sliderIteration.SetAlpha(sliderIterator >= Workforce.GetTotalWorkforceCount() ? 0 : 1);
                    sliderIterator++;
                }
            }
        }
        
        private PCUIBasicSlider GetSlotSlider(int index)
        {
            PCUIBasicSlider slider = null;
            if (index >= Sliders.Count)
            {
                slider = Factory.Create<PCUIBasicSlider>(SliderPrefab, gameObject.transform);
                // New segments are moved under the prefab's parent so they sit beside it.
                slider.gameObject.SetParent(SliderPrefab.transform.parent);
                Sliders.Add(slider);
            }
            else
            {
                slider = Sliders[index];
            }
            return slider;
        }
        
        private void OnEventCitizenChanged(PCCitizenWorkforce workforce, PCCitizen citizen)
        {
            RefreshEfficiencySliders();
        }

        public void ClearCallbacks()
        {
            if (Workforce)
            {
                Workforce.EventCitizenAdded -= OnEventCitizenChanged;
                Workforce.EventCitizenRemoved -= OnEventCitizenChanged;
            }
        }
        
        protected override void OnDisable()
        {
            ClearCallbacks();
            base.OnDisable();
        }
    }
}
