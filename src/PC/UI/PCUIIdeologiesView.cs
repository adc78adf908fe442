/*
 * Fills a root with one slider for each pair of opposing ideologies and places the handle to show
 * which side of each pair the current tribe holds. Set stores the tribe from a view model and then
 * rebuilds the sliders. Each slider gets both ideologies' names and icons. It also gets the view
 * model of whichever ideology the tribe holds.
 */
using PC.Citizens;
using System.Collections.Generic;
using PC.ViewModels;
using UnityEngine;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    public class PCUIIdeologiesView : PCUIView, IView<PCCitizenTribeViewModel>
    {
        [Inject] PCCitizenManager CitizenManager;

        [SerializeField] private PCUIBasicDoubleValueSlider SliderPrefab;
        [SerializeField] RectTransform Root;
        List<PCUIBasicDoubleValueSlider> Sliders = new List<PCUIBasicDoubleValueSlider>();
        /// <summary>
        /// Setup and SetupSlider read this; it must be set before Setup runs.
        /// </summary>
        [SerializeField] public PCCitizenTribe Tribe { get; private set; }



        public void Set(PCCitizenTribeViewModel viewModel)
        {
            Tribe = viewModel.Tribe;
            Setup();
        }
        public void Setup()
        {
            // The prefab is added to the slider list once, so it is part of the list that
            // GameObjectPopulate receives.
            if (!Sliders.Contains(SliderPrefab)) { Sliders.Add(SliderPrefab); }
            var getCitizenOpposableIdeologies = CitizenManager.GetOpposingIdeologiesByIdeologies();
            this.GameObjectPopulate(SliderPrefab, Root, getCitizenOpposableIdeologies, Sliders, SetupSlider);
        }

        private void SetupSlider(PCUIBasicDoubleValueSlider sliderElement, KeyValuePair<PCCitizenIdeology, PCCitizenIdeology> ideologyPair)
        {
            sliderElement.SetTexts(ideologyPair.Key.Asset.GetLocalizedName(), ideologyPair.Value.Asset.GetLocalizedName());
            sliderElement.SetIcons(ideologyPair.Key.Asset.GetIcon, ideologyPair.Value.Asset.GetIcon);
            // The slider runs from 1 to 4, with the left ideology on the low half and the right
            // ideology on the high half.
            sliderElement.SetSlider(1, 4);


            Tribe.TribeIdeologyManager.GetIdeologyInstance(ideologyPair.Key, out var left);
            Tribe.TribeIdeologyManager.GetIdeologyInstance(ideologyPair.Value, out var right);

            // Stays 0 when the tribe holds neither ideology; then no slider value is set and no
            // view model is bound.
            int side = 0;
            // Left is checked first, so when the tribe holds both ideologies only the left one is
            // shown. A left value maps to 3 minus the value, so 1 gives 2 and 2 gives 1: a higher
            // value moves further left.
            if (left != null)
            {
                sliderElement.SetSliderValue(3 - left.Value);
                side = 3 - left.Value;
                sliderElement.GetComponent<PCCitizenIdeologyViewModel>().Set(left);

            }
            else if (right != null)
            {
                // A right value maps to the value plus 2, so 1 gives 3 and 2 gives 4: a higher
                // value moves further right.
                sliderElement.SetSliderValue(right.Value + 2);
                side = right.Value + 2;
                sliderElement.GetComponent<PCCitizenIdeologyViewModel>().Set(right);
            }

            sliderElement.SetSideFade(side);
        }
    }
}
