/*
 * Builds a compact row of skill icons for a building: one icon for each skilled production slot
 * entry with its slot count, plus one icon for the remaining unskilled workforce slots. The icons
 * are pooled. The serialized template is the first pool entry, extra icons are cloned beside it,
 * and unused ones are deactivated. Setup calls Clear first, so each call starts hidden and refills
 * from index zero.
 */
using System.Collections.Generic;
using PC.Citizens;
using TMPro;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUICitizenSkillSlotMiniatureView : PCUIView
    {
        [Inject]
        PCUICitizenIconsVisualDefinition CitizenVisualDefinition;
        
        [SerializeField]
        private string HeaderLabelText = "Desirable Workers";
        [SerializeField]
        public TextMeshProUGUI HeaderLabel;
        [SerializeField] private PCUICitizenSkillIcon CitizenSkillIcon;

        protected int TotalSkillIconsCount = 0;
        
        /// <summary>
        /// This is the pool of icon instances, and index i in Setup maps to entry i here.
        /// </summary>
        private List<PCUICitizenSkillIcon> SkillIconMiniatures = new List<PCUICitizenSkillIcon>();
        
        public void Initialize()
        {
            HeaderLabel.text = HeaderLabelText;
        }
        
        public void Clear()
        {
            TotalSkillIconsCount = 0;

            // The template is added only once, so it is reused as the first icon instead of being
            // cloned.
            if (SkillIconMiniatures.Contains(CitizenSkillIcon) == false)
                SkillIconMiniatures.Add(CitizenSkillIcon);
            CitizenSkillIcon.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        public void Setup(PCBuilding building)
        {
            Clear();

            var ProductionSlotsBySkills = building.GetFunction().RelatedBuildingMode.ProductionSlotsBySkills;
            TotalSkillIconsCount = ProductionSlotsBySkills.Count;
            int i = 0;
            int totalSkilledCitizenSlotsCount = 0;
            foreach (var citizenProductionSlot in ProductionSlotsBySkills)
            {
                GenerateSkillIconElement(i).Initialize(citizenProductionSlot.Key, citizenProductionSlot.Value);
                totalSkilledCitizenSlotsCount += citizenProductionSlot.Value;
                i++;
            }

            var normalSlots = building.GetFunction().GetWorkforceSlots();
            // For example, 10 workforce slots with 3 and 2 skilled slots leave 5 normal slots. A
            // result of zero or less adds no normal icon.
            var normalCitizenSlotsCount = normalSlots - totalSkilledCitizenSlotsCount;
            if (normalCitizenSlotsCount > 0)
            {
                GenerateSkillIconElement(i).Initialize(CitizenVisualDefinition.NormalSlotIcon, normalCitizenSlotsCount);
                i++;
            }

            
            for (; i < SkillIconMiniatures.Count; i++)
            {
                SkillIconMiniatures[i].gameObject.SetActive(false);
            }
            
            // Visibility depends only on the skilled entries, so a building with nothing but
            // normal slots stays hidden.
            gameObject.SetActive(TotalSkillIconsCount > 0);
        }

        private PCUICitizenSkillIcon GenerateSkillIconElement(int index)
        {
            PCUICitizenSkillIcon skillIconMiniature; 
            if (index >= SkillIconMiniatures.Count)
            {
                // The clone is placed under the template's parent, so new icons join the same
                // layout.
                skillIconMiniature = Instantiate(CitizenSkillIcon, CitizenSkillIcon.transform.parent);
                SkillIconMiniatures.Add(skillIconMiniature);
            }
            else
            {
                skillIconMiniature = SkillIconMiniatures[index];
            }
            skillIconMiniature.gameObject.SetActive(true);

            return skillIconMiniature;
        }
    }
}
