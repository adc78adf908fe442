/*
 * Fills a descriptive tooltip for a building's skill requirement. Setup stores the skill and
 * building, builds the name, description, header and info strings, and hands them to the base
 * Setup overload. With a skill, whether the header or the info text is filled depends on whether
 * any active tribe has that skill. With no skill, the slot accepts any worker and the emblem area
 * is hidden.
 */
using PC.Citizens;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;
using System.Linq;
using System.Collections.Generic;
using PC.Extensions;

namespace PC.UI
{
    public class PCUIWorkforceSkillTooltipContent : VMDescriptiveTooltipContent
    {
	    [Inject]
	    private PCCitizenManager CitizenManager;
	    
	    [SerializeField]
        private PCUICitizenTribeIdeologyEmblem EmblemPrefab;

        private List<PCUICitizenTribeIdeologyEmblem> Emblems = new List<PCUICitizenTribeIdeologyEmblem>();

        [SerializeField]
        private RectTransform EmblemRoot;

        private PCBuildingInstance BuildingInstance;
        private PCCitizenSkill Skill;

        public void Setup(PCCitizenSkill skill, PCBuildingInstance buildingInstance)
        {
	        EmblemPrefab.gameObject.SetActive(false);
	        
            Skill = skill;
            BuildingInstance = buildingInstance;

            // Strings that no branch fills are passed on empty, for example the header when no
            // tribe has the skill.
            string skillName = "";
            string skillDescription = "";
            string headerText = "";
            string infoText = "";
            if (Skill)
            {
                skillName = Skill.Asset.GetLocalizedName();
                skillDescription = "Higher skill levels increase worker’s Productivity in this building.";
                
                // Only the number of matching active tribes is used here: one or more fills the
                // header, and none fills the info line.
                var tribes = CitizenManager.GetActiveTribes().Where(tribe => tribe.TribeSkills.HasSkill(Skill)).ToList();
                if (tribes.Count > 0)
                {
                    headerText = "Tribes with this skill";
                }
                else
                {
                    infoText = "There are no Tribes with this skill";
                }
            }
            else
            {
                skillName = "Any Skill";
                skillDescription = "You can assign any workers here, regardless of their skill."; 
                infoText = "";
                EmblemRoot.gameObject.SetActive(false);
            }

            Setup(skillName, skillDescription, headerText, infoText);
        }

    }
}
