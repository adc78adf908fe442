/*
 * Fills the workforce tooltip in one of three modes: an empty slot (SetupEmpty), a single citizen
 * (SetupForCitizen) or a whole tribe (SetupForTribe). Each mode first chooses, through
 * SetLabelsActive, whether citizen details or the idle-citizen line show. The citizen and tribe
 * modes then write headers, productivity and a pooled row of skill icons. The tribe mode
 * subscribes to the citizen manager's free-count event so the idle count stays current, and
 * ClearCallbacks removes that subscription. Header and sickness updates do nothing while the
 * tooltip is inactive; ForcedCalbacksCall reruns both.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PC.Citizens;
using PC.Extensions;
using System.Collections.Generic;
using System.Linq;
using VM;
using Zenject;
using SystemLocalization = System.Globalization;

namespace PC.UI
{
	public class PCUITooltipContentWorkforceCitizen : VMFixedTooltipContent
	{
		[SerializeField]
		private TextMeshProUGUI BigHeader;

		[SerializeField]
		private PCUIBasicLabel IdleCitizenLabel;

		[SerializeField]
		private TextMeshProUGUI SmallHeader;

		[SerializeField]
		private TextMeshProUGUI SkillsHeader;

		[SerializeField]
		private TextMeshProUGUI WorkforceProfessionHeader;

		[SerializeField]
		private TextMeshProUGUI WorkforceProfessionText;
		
		[SerializeField]
		private PCUIBasicLabel ProductivityLabel;
		
		[SerializeField]
		private PCUIBasicLabel SkillLabel;

		[SerializeField]
		private TextMeshProUGUI SkillInfo;

		[SerializeField]
		private PCUIBasicLabel RelationsLabel;

		[SerializeField]
		private PCUIBasicLabel SickLabel;

		[SerializeField]
		private RectTransform IconGrid;

		[SerializeField]
		private PCUIBasicLabel IconPrefab;

		[SerializeField]
		private GameObject SkillSlotNotification;

		/// <summary>
		/// Pool of skill icons reused between setups. SetupSkills puts the prefab itself in slot 0
		/// and adds instantiated copies under IconGrid as needed.
		/// </summary>
		private List<PCUIBasicLabel> SkillIcons = new List<PCUIBasicLabel>();

		/// <summary>
		/// Citizen decides whether UpdateCitizenCountHeader names a tribe or shows a free count,
		/// and ClearCallbacks checks Tribe before removing the event handler.
		/// </summary>
		private PCCitizenTribe Tribe;
		private PCCitizen Citizen;

		[Inject]
		private PCDefaults Defaults;

		[Inject]
		private PCCitizenManager CitizenManager;
		
		public void Initialize()
		{
			SkillLabel.SetTitle("Skill");
			RelationsLabel.SetTitle("Relations");
			SickLabel.SetTitle("Sickness");
			SickLabel.gameObject.SetActive(false);
			WorkforceProfessionHeader.gameObject.SetActive(false);
			WorkforceProfessionText.gameObject.SetActive(false);
		}

		public void SetupEmpty(PCClusterCitizenManager clusterCitizenManager, IPCBuildingFunctionModuleShelterCitizensHolderProvider shelterInstance = null, PCCitizenSkill requiredSkill = null)
		{
			// Hides the citizen details and shows the idle-citizen line. With no cluster manager
			// the method stops here, and BigHeader keeps its earlier text.
			SetLabelsActive(false);

			if (!clusterCitizenManager)
			{
				return;
			}
			
			// Shelter slots report homeless citizens instead of idle ones and skip the skill
			// check.
			if (shelterInstance is PCBuildingFunctionCitizenShelter)
			{
				if (clusterCitizenManager.HomelessCitizens.Count <= 0)
				{
					BigHeader.text = "No homeless citizens";
				}
				else
				{
					BigHeader.text = "Empty beds for citizen";
				}
				
				IdleCitizenLabel.Set("Homeless citizens in district", clusterCitizenManager.HomelessCitizens.Count.ToString());
				return;
			}
			
			// SetLabelsActive(false) hid SkillInfo, so a skilled slot shows it again. The
			// notification appears only when no idle citizen's tribe has the required skill.
			if (requiredSkill)
			{
				BigHeader.text = requiredSkill.Asset.GetLocalizedName() ?? "";
				SkillInfo.gameObject.SetActive(true);
				SkillInfo.text = "Skilled workplace";

				var idleCitiznesWithSkill = clusterCitizenManager.IdleCitizens.Where(citizen => citizen.Tribe.TribeSkills.HasSkill(requiredSkill));
				IdleCitizenLabel.Set("Skilled idle workers in district", idleCitiznesWithSkill.Count().ToString());

				SkillSlotNotification.gameObject.SetActive(!idleCitiznesWithSkill.Any());
				return;
			}
			
			SkillSlotNotification.gameObject.TrySetActive(false);

			if (clusterCitizenManager.IdleCitizens.Count <= 0)
			{
				BigHeader.text = "No idle citizens";
			}
			else
			{
				BigHeader.text = "Empty workplace for citizen";
			}
			
			IdleCitizenLabel.Set("Idle citizens in district", clusterCitizenManager.IdleCitizens.Count.ToString());
		}
		
        public void SetupForCitizen(PCCitizen citizen, PCCitizenSkill requiredSkill)
        {
			// Removes a free-count handler left by an earlier SetupForTribe before Tribe is
			// overwritten; without this, the handler would stay subscribed.
			ClearCallbacks();
			
			SetLabelsActive(true);

			var workforce = citizen.Workplace;
			IWorkforceProvider workforceProvider = null;

			if (workforce)
			{
				workforceProvider = workforce.GetWorkforceProvider();
			}
			
			Citizen = citizen;
			Tribe = citizen.Tribe;

			#region Header&Tribe
			
			BigHeader.text = "Citizen";
			SkillsHeader.text = "Skills";
			UpdateCitizenCountHeader();
			#endregion

			ProductivityLabel.SetTitle("Base productivity");
			ProductivityLabel.SetValue($"{Defaults.ProductivityPerCitizen} points");
			
			SetupSkillLabel(Tribe, workforceProvider, citizen);

			RelationsLabel.gameObject.SetActive(false);

			SetupSkills(Tribe.GetSkills());

			UpdateSickLabel();

			// The advice text appears only when the slot requires a skill, and its wording depends
			// on whether the citizen's tribe has that skill.
			SkillInfo.gameObject.TrySetActive(requiredSkill != null);
			if (requiredSkill != null)
			{
				SkillInfo.SetText(Citizen.Tribe.TribeSkills.HasSkill(requiredSkill)  ? "This citizen’s skill is optimal for this job" :  "This Citizen’s skill is too low. Increase it to increase his efficiency");
			}
			
			SkillSlotNotification.gameObject.TrySetActive(false);
        }

		public void SetupForTribe(PCCitizenTribe tribe, IWorkforceProvider workforceProvider)
		{
			ClearCallbacks();
			
			SetLabelsActive(true);

			Citizen = null;
			Tribe = tribe;

			#region Header&Tribe
			
			BigHeader.text = Tribe.Asset.Data.NameKey.GetTranslationFromId();
			UpdateCitizenCountHeader();
			SkillsHeader.text = "Tribe skills";
			#endregion
			
			ProductivityLabel.Set(PCUILocalization.ProductivityPerCitizenKey.GetLocalized(), Defaults.ProductivityPerCitizen + PCUILocalization.ProductivityPointsKey.GetLocalized());

			// Keeps the idle count in the small header current while the tooltip is active.
			// ClearCallbacks removes the handler on the next setup or when called from outside.
			CitizenManager.GetState().EventFreeCitizenCountChanged += UpdateCitizenCountHeader;

			SetupSkillLabel(tribe, workforceProvider, null);

			RelationsLabel.gameObject.SetActive(false);
			SickLabel.gameObject.SetActive(false);

			SetupSkills(tribe.GetSkills());
		}
		
		/// <summary>
		/// A null or empty name or description hides its text object and leaves the old text in
		/// place.
		/// </summary>
		public void SetupWorkforceProfession(string name, string description)
		{
			if(!name.IsNullOrEmpty())
				WorkforceProfessionHeader.SetText(name);

			WorkforceProfessionHeader.gameObject.SetActive(!name.IsNullOrEmpty());
			
			if(!description.IsNullOrEmpty())
				WorkforceProfessionText.SetText(description);

			WorkforceProfessionText.gameObject.SetActive(!description.IsNullOrEmpty());
		}

		/// <summary>
		/// Citizen details and the idle-citizen line are mutually exclusive: true shows the details
		/// and hides the idle line, and false does the reverse. SkillInfo is only hidden here,
		/// never shown, so each setup method decides when it appears.
		/// </summary>
		private void SetLabelsActive(bool active)
		{
			SmallHeader.gameObject.SetActive(active);
			SkillsHeader.gameObject.SetActive(active);
			ProductivityLabel.gameObject.SetActive(active);
			SkillLabel.gameObject.SetActive(active);
			RelationsLabel.gameObject.SetActive(active);
			SickLabel.gameObject.SetActive(active);
			IconGrid.gameObject.SetActive(active);
			SkillSlotNotification.gameObject.SetActive(active);

			if (!active)
			{
				SkillInfo.gameObject.SetActive(false);
			}

			IdleCitizenLabel.gameObject.SetActive(!active);
		}
		
		private void SetupSkills(List<PCCitizenSkillInstance> skills)
		{
			int i = 0;
			
			// Example: with only the prefab pooled and three skills, slot 0 reuses the prefab and
			// two copies are instantiated. A later call with one skill hides slots 1 and 2 instead
			// of destroying them.
			if (!SkillIcons.Contains(IconPrefab))
			{
				SkillIcons.Add(IconPrefab);
			}
			
			foreach (var skill in skills)
			{
				PCUIBasicLabel label;
				
				if (i >= SkillIcons.Count)
				{
					label = Instantiate(IconPrefab, IconGrid);
					SkillIcons.Add(label);
				}
				else
				{
					label = SkillIcons[i];
				}
				
				label.gameObject.SetActive(true);

				label.SetIcon(skill.GetSkill().Asset.GetIcon);
				label.SetValue(skill.GetLevel().ToString());
				
				i++;
			}

			for (; i < SkillIcons.Count; i++)
			{
				SkillIcons[i].gameObject.SetActive(false);
			}
		}

		private void SetupSkillLabel(PCCitizenTribe tribe, IWorkforceProvider workforceProvider, PCCitizen citizen)
		{
			int skillPoints = 0;

			string plus = skillPoints > 0 ? "+" : "";

			if (skillPoints == 0)
			{
				SkillLabel.gameObject.SetActive(false);
				return;
			}

			SkillLabel.SetValue(plus + skillPoints + " points");
			SkillLabel.gameObject.SetActive(true);
		}

		private void UpdateSickLabel()
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			SickLabel.gameObject.SetActive(false);
		}
		
		private void UpdateCitizenCountHeader()
		{
			// Returns early while the tooltip is not active in the hierarchy, so event callbacks
			// that arrive then change nothing until a later refresh.
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			SmallHeader.text = Citizen
				? "Citizen from " + Citizen.Tribe.GetName()
				: $"{Tribe.TribeCitizensManager.GetFreeCitizensCount()} idle citizens";
		}

		/// <summary>
		/// Lets the owner refresh the header and sickness label, for example after the tooltip
		/// becomes active, since both skip their work while it is inactive.
		/// </summary>
		public void ForcedCalbacksCall()
		{
			UpdateCitizenCountHeader();
			UpdateSickLabel();
		}
		
		public void ClearCallbacks()
		{
			if (Tribe)
			{
				CitizenManager.GetState().EventFreeCitizenCountChanged -= UpdateCitizenCountHeader;
			}
		}
	}
}
