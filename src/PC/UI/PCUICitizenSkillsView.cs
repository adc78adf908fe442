/*
 * Shows a building's skilled production slots as full-size icons under Root. Each icon gets a
 * tooltip with the skill's localized name followed by a shared explanatory line. The same building
 * is then passed to the miniature slot view. Icons are pooled in SkillIcons with the serialized
 * template as the first entry. Setup reuses them by index, clones more when needed and hides the
 * rest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PC.Extensions;
using VM;

namespace PC.UI
{
    public class PCUICitizenSkillsView : PCUIView
    {
        [SerializeField]
        private List<PCUICitizenSkillIcon> SkillIcons = new List<PCUICitizenSkillIcon>();

        [SerializeField] 
        public RectTransform Root;
        
        [SerializeField] 
        [Multiline] 
        private string SkillIconTooltipText = "Workers with this skill will boost productivity";
        [SerializeField] private PCUICitizenSkillIcon CitizenSkillIcon;
        [SerializeField] private PCUICitizenSkillSlotMiniatureView MiniatureSkillSlots;

        protected int TotalSkillIconsCount = 0;
        
        public void Clear()
        {
            TotalSkillIconsCount = 0;

            // The template is kept as pool entry zero, so it is filled first and never duplicated.
            if (SkillIcons.Contains(CitizenSkillIcon) == false)
                SkillIcons.Add(CitizenSkillIcon);
            CitizenSkillIcon.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
        /// <summary>
        /// Ensures the miniature view's header text is set once, on the first Setup call.
        /// </summary>
        private bool Initialized;
        public void Setup(PCBuilding building)
        {
            Clear();
            if (!Initialized)
            {
                Initialized = true;
                MiniatureSkillSlots.Initialize();
            }


            var ProductionSlotsBySkills = building.GetFunction().RelatedBuildingMode.ProductionSlotsBySkills;
            TotalSkillIconsCount = ProductionSlotsBySkills.Count;

            int i = 0;
            foreach (var citizenProductionSlot in ProductionSlotsBySkills)
            {
                PCUICitizenSkillIcon skillIcon;
                
                if (i >= SkillIcons.Count)
                {
                    // Unlike in the miniature view, clones here are parented to Root and not to
                    // the template's parent.
                    skillIcon = Instantiate(CitizenSkillIcon, Root);
                    SkillIcons.Add(skillIcon);
                }
                else
                {
                    skillIcon = SkillIcons[i];
                }
                
                skillIcon.Initialize(citizenProductionSlot.Key, citizenProductionSlot.Value);
                skillIcon.gameObject.SetActive(true);
                
                // The tooltip is the skill's localized name, then a line break, then
                // SkillIconTooltipText.
                string tooltipText =  $"{citizenProductionSlot.Key.Asset.GetLocalizedName()}{System.Environment.NewLine}{SkillIconTooltipText}";
                skillIcon.GetComponent<VMFixedTooltip>().IfIs((tooltip) =>  
                {
                    tooltip.SetText(tooltipText);
                });

                i++;
            }

            for (; i < SkillIcons.Count; i++)
            {
                SkillIcons[i].gameObject.SetActive(false);
            }
            
            // The view hides when there are no skilled entries. The miniature view is still set up
            // afterwards and hides itself by the same rule.
            gameObject.SetActive(TotalSkillIconsCount > 0);
            MiniatureSkillSlots.Setup(building);
        }

        private bool HasSkillIconTooltip()
        {
            return Root.GetComponentsInChildren<Image>().Any(skillIcon => skillIcon.GetComponent<VMFixedTooltip>());
        }
    }
}
