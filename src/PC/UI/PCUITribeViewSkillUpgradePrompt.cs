/*
 * A confirmation prompt for upgrading a tribe skill, shown over the tribe window. Initialize must
 * run first: it stores the window and hooks up the buttons. ShowPrompt stores the tribe and skill,
 * fills in the icon and text, selects the confirm button and shows the view. While the prompt is
 * shown, the tribe window's close button is disabled. Confirm improves the tribe's existing
 * instance of the skill or, if the tribe has none, calls AddNewSkillUsingPoints, and then hides
 * the prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using PC.Citizens;
using TMPro;

namespace PC.UI
{
	public class PCUITribeViewSkillUpgradePrompt : PCUIView
	{
		[SerializeField] private TextMeshProUGUI HeaderLabel;
		[SerializeField] private Image HeaderIcon;
		[SerializeField] private TextMeshProUGUI DescriptionLabel;
		[SerializeField] PCUIBasicButton CancelButton;
		[SerializeField] PCUIBasicButton ConfirmButton;

		[SerializeField] private PCUITribeWindow TribeWindow;

		private PCCitizenSkillInstance SkillInstance;
		private PCCitizenSkill Skill;
		private PCCitizenTribe Tribe;

		public void Initialize(PCUITribeWindow tribeView)
		{
			TribeWindow = tribeView;

			CancelButton.ClickAction += OnCancelClicked;
			ConfirmButton.ClickAction += OnConfirmClicked;

			CancelButton.Initialize(false);
			ConfirmButton.Initialize(false);
		}

		public void ShowPrompt(PCCitizenTribe tribe, PCCitizenSkill skill)
		{
			ResetView();
			Tribe = tribe;
			Skill = skill;

			// A missing instance is what makes Confirm add the skill instead of improving it.
			SkillInstance = Tribe.GetSkill(Skill.GetId());
			HeaderIcon.sprite = Skill.Asset.GetIcon;
			DescriptionLabel.SetText("Do you want to upgrade " + Skill.Asset.Data.ID + "?");

			ConfirmButton.Button.Select();
			Show();
		}

		public override void ResetView()
		{
			base.ResetView();

			ClearCallbacks();
		}

		public override void Show()
		{
			base.Show();

			// Keeps the tribe window from closing underneath the prompt; Hide turns the button
			// back on.
			TribeWindow.SetCloseButtonInteractable(false);
		}

		public override void Hide()
		{
			base.Hide();

			TribeWindow.SetCloseButtonInteractable(true);
			// Runs after base.Hide, so the next ShowPrompt starts from a reset view.
			ResetView();
		}

		private void OnCancelClicked(PCUIBasicButton a)
		{
			Hide();
		}

		private void OnConfirmClicked(PCUIBasicButton a)
		{
			PCCitizenTribeSkillsManager skillsManager = Tribe.TribeSkills;

			if (SkillInstance)
			{
				skillsManager.ImproveSkill(SkillInstance);
			}
			else
			{
				skillsManager.AddNewSkillUsingPoints(Skill);
			}

			Hide();
		}

		public void ClearCallbacks()
		{

		}
	}
}
