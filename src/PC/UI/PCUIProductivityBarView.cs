/*
 * Draws a building's productivity bar as a row of coloured segments, one per citizen assigned to
 * the workforce. Each segment's width is that citizen's productivity share of the bar, measured
 * against the most productivity the workforce's slots could reach. SetupBar stores the workforce
 * and subscribes to citizen add/remove events and to each active tribe's skill-level changes.
 * Every one of those events rebuilds the whole row through RefreshProductivitySlider. OnDisable
 * removes the subscriptions again. Segments come from a pool that starts with the scene's prefab
 * instance and grows through Factory.Create.
 */
using UnityEngine;
using UnityEngine.UI;
using VM;
using VM.MVVM;
using Zenject;
using System.Collections.Generic;
using System.Linq;

namespace PC.UI
{
    using PC.Citizens;
    using PC.ViewModels;

    public class PCUIProductivityBarView : PCUIView, IView<PCBuildingWorkforceViewModel>
    {
        [SerializeField] private PCUIBasicSlider SliderPrefab;
        [SerializeField] private RectTransform ProductivityBar;
        [SerializeField] private VMFixedTooltip ProductivityBarTooltip;

        [Inject] private PCDefaults Defaults;
        [Inject] private PCCitizenManager CitizenManager;

        private List<PCUIBasicSlider> Sliders = new List<PCUIBasicSlider>();

        private PCCitizenWorkforce Workforce;

        private int SliderParticleSize = 10;

        private float SingleSliderSize;

        public void Set(PCBuildingWorkforceViewModel viewModel)
        {
            SetupBar(viewModel.Workforce);
        }

        public void SetupBar(PCCitizenWorkforce workforce)
        {
            Workforce = workforce;

            ProductivityBarTooltip.Content<VMDescriptiveTooltipContent>().Setup(
                        "Productivity",
                        "Productivity measures the efficiency of workers inside this building. The higher the workers' skill, the higher boost to the Productivity.",
                        "",
                        ""
                        );

            if (!Sliders.Contains(SliderPrefab))
                Sliders.Add(SliderPrefab);

            // Without a workforce this returns before subscribing or calling Show, after the
            // tooltip and the pool have already been prepared.
            if (!Workforce)
                return;

            SingleSliderSize = GetSingleSliderSize();

            // Each handler is removed before it is added, so repeated SetupBar calls on the same
            // workforce or tribes do not stack duplicate subscriptions.
            Workforce.EventCitizenAdded -= OnEventCitizenChanged;
            Workforce.EventCitizenAdded += OnEventCitizenChanged;

            Workforce.EventCitizenRemoved -= OnEventCitizenChanged;
            Workforce.EventCitizenRemoved += OnEventCitizenChanged;

            foreach (var tribe in CitizenManager.GetActiveTribes())
            {
                tribe.TribeSkills.SkillLevelChangedAction -= RefreshProductivitySlider;
                tribe.TribeSkills.SkillLevelChangedAction += RefreshProductivitySlider;
            }

            RefreshProductivitySlider();
            Show();
        }

        private void OnEventCitizenChanged(PCCitizenWorkforce workforce, PCCitizen citizen)
        {
            RefreshProductivitySlider();
        }

        /// <summary>
        /// Returns the bar width that stands for SliderParticleSize points of productivity. Each
        /// slot counts the ProductivityPerCitizen base, and skilled slots add the skill's bonus at
        /// the maximum skill level. Example: width 400, one group of 2 slots, base 10, max bonus 10
        /// gives 2*10 + 2*10 = 40 points, so the result is 400*10/40 = 100. A skilled citizen with
        /// bonus 10 then gets a 200-wide segment, and two such citizens fill the bar.
        /// </summary>
        private float GetSingleSliderSize()
        {
            int slotsAmount = 0;

            if (!Workforce)
                return 0;

            foreach (var s in Workforce.WorkforceSkillsSlots)
            {
                slotsAmount += s.MaxSlotsCount * Defaults.ProductivityPerCitizen;

                if (s.Skill == null)
                    continue;

                slotsAmount += s.MaxSlotsCount * s.Skill.Asset.Data.ProductivitySkilBonus[Defaults.Data.MaxSkillLevel];
            }

            return (ProductivityBar.sizeDelta.x * SliderParticleSize) / slotsAmount;
        }

        private void RefreshProductivitySlider()
        {
            SingleSliderSize = GetSingleSliderSize();
            float newWidth = 0f;

            int i = 0;
            if (Workforce)
            {
                PCUIBasicSlider newSlider = null;

                foreach (var s in Workforce.WorkforceSkillsSlots)
                {

                    var workedOnSkill = s.Skill;
                    foreach (var citizen in s.AssignedCitizens)
                    {
                        if (i >= Sliders.Count)
                        {
                            // New segments are created under this object and then moved to the
                            // prefab's parent, so they sit in the same container as the prefab.
                            newSlider = Factory.Create<PCUIBasicSlider>(SliderPrefab, gameObject.transform);
                            newSlider.gameObject.SetParent(SliderPrefab.transform.parent);
                            Sliders.Add(newSlider);
                        }
                        else
                            newSlider = Sliders[i];

                        newSlider.SetSlider(0, 1);
                        newSlider.SetSliderValue(1);
                        newSlider.SetColor(citizen.Tribe.MainColor);

                        newSlider.SetBarVisible(true);

                        // The skill icon and bonus apply only when the slot has a skill and the
                        // citizen's own tribe has learned it; otherwise the segment uses just the
                        // base productivity.
                        var hasSkill = workedOnSkill && citizen.Tribe.TribeSkills.HasSkill(workedOnSkill);

                        newSlider.SetIcon(hasSkill ? workedOnSkill.Asset.GetIcon : null);

                        int addedBonus = Defaults.ProductivityPerCitizen;
                        if (hasSkill)
                            addedBonus += citizen.Tribe.GetSkill(workedOnSkill.Asset.Data.ID).GetBonus();

                        float newValue = (addedBonus / SliderParticleSize) * SingleSliderSize;

                        // Each segment starts where the previous one ended, because newWidth
                        // accumulates the widths, so the segments sit end to end from the left.
                        newSlider.SliderRectTransform.anchoredPosition = new Vector2(newWidth, 0f);
                        newSlider.SliderRectTransform.sizeDelta = new Vector2(newValue, 0f);
                        newSlider.gameObject.SetActive(true);

                        newWidth += newValue;
                        ++i;
                    }
                }
            }

            // The last segment filled gets its bar hidden, unlike the earlier ones, which were set
            // visible above.
            if (i > 0 && Sliders.Count() > i - 1)
                Sliders[i - 1].SetBarVisible(false);

            this.Deactivate(Sliders, i);
        }

        public void ClearCallbacks()
        {
            if (Workforce)
            {
                Workforce.EventCitizenAdded -= OnEventCitizenChanged;
                Workforce.EventCitizenRemoved -= OnEventCitizenChanged;
            }
            foreach (var tribe in CitizenManager.GetActiveTribes())
                tribe.TribeSkills.SkillLevelChangedAction -= RefreshProductivitySlider;
        }

        /// <summary>
        /// Unsubscribes whenever the view is disabled, so a hidden bar is not rebuilt by workforce
        /// or skill events.
        /// </summary>
        protected override void OnDisable()
        {
            ClearCallbacks();
            base.OnDisable();
        }
    }
}
