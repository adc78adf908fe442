/*
 * Displays one citizen skill of a tribe as a button showing its level and whether a skill point
 * can raise it. Set takes the skill from a view model, and SetButton looks up the tribe's instance
 * of that skill, fills the view model, and refreshes colours, icons and interactability. The first
 * click on the button swaps the icon for a checkmark and raises FirstClickButtonAction. A caller
 * can then call OnOtherButtonFirstClick on the other buttons so that only one stays in that
 * first-click state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VM.UI;
using VM;
using PC.Citizens;
using VM.MVVM;

namespace PC.UI
{
    /// <summary>
	/// One tribe skill button view.
	/// </summary>
    public class PCUITribeSkillButton : PCUIBasicButton, IView<PCCitizenSkillViewModel>
    {
        [SerializeField]
        private Image ButtonBackgroud;

        [Header("Level up")]
        [SerializeField]
        private Image SkillButtonOutline;
        [SerializeField]
        private Image LevelUpIconOutline;
        [SerializeField]
        private Image LevelUpIcon;
        [SerializeField]
        private Image CheckmarkIcon;
        /// <summary>
        /// The level background is tinted LevelUpColor when a level-up is possible and white
        /// otherwise.
        /// </summary>
        [SerializeField]

        private Image LevelBackground;
        [SerializeField] PCCitizenSkillViewModel ViewModel;

        /// <summary>
        /// Serialized, so Set can use a tribe assigned in the editor, and SetButton overwrites it.
        /// </summary>
        [field:SerializeField] public PCCitizenTribe Tribe { get; private set; }
        public PCCitizenSkill Skill { get; private set; }
        public PCCitizenSkillInstance SkillInstance { get; private set; }
        /// <summary>
        /// Whether the button has received its first click since the last SetButton or reset.
        /// </summary>
        bool WasFirstClick = false;
        public event Action<PCCitizenSkill> FirstClickButtonAction;
        private Color LevelUpColor = new Color(0.501f, 0.501f, 1.0f);
        private Color LevelUpOutlineColor = new Color(0.0f, 0.616f, 1.0f);

        private PCCitizenSkillViewModel SkillViewModel;

        public void Set(PCCitizenSkillViewModel viewModel)
        {
            // A missing view model or a view model without a skill leaves the button unchanged.
            if (!viewModel)
            {
                return;
            }

            SkillViewModel = viewModel;

            if (!SkillViewModel.Skill)
            {
                return;
            }

            Skill = SkillViewModel.Skill;
            SetButton(Skill, Tribe);
        }

        public void SetButton(PCCitizenSkill skill, PCCitizenTribe tribe, bool withoutRefresh = false)
        {
            // Removing the click handler before AddCallbacks keeps repeated SetButton calls from
            // stacking subscriptions.
            RemoveCallbacks();
            Initialize();

            WasFirstClick = false;

            Tribe = tribe;
            Skill = skill;

            // A falsy instance is treated below as level 0, so the button shows a faded icon and
            // hides the level text.
            SkillInstance = Tribe.GetSkill(Skill.GetId());

            ViewModel.Set(new PCCitizenSkillViewModel.SkillData(Skill, SkillInstance));
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            SetIcon(Skill.Asset.GetIcon);

            // Pass withoutRefresh to skip the visual update, for example when refreshing many
            // buttons in one pass.
            if (!withoutRefresh)
            {
                RefreshButton();
            }

            AddCallbacks();
        }

        public void RefreshButton()
        {
            RefreshIcons();
            int skillPoints = Tribe.TribeSkills.SkillPoints;

            if (SkillInstance)
            {
                // Interactable only while the tribe has points left and the skill is below its
                // maximum. For example, with 2 points at level 3 of 3, the button is disabled.
                SetInteractable(skillPoints > 0 && SkillInstance.GetLevel() < SkillInstance.GetMaxLevel());
            }
            else
            {
                SetInteractable(skillPoints > 0);
            }

            bool levelUpIsPossible = false;
            if (SkillInstance)
            {
                levelUpIsPossible = skillPoints > 0 && SkillInstance.GetLevel() < SkillInstance.GetMaxLevel();
                SetText(SkillInstance.GetLevel().ToString());

				string header = $"{SkillInstance.GetSkill().Asset.GetLocalizedName()} - level {SkillInstance.GetLevel()} ";
				string body = SkillInstance.GetSkill().Asset.GetLocalizedDescription();
			}
            else
            {
                // Without an instance, any remaining point allows a level-up.
                levelUpIsPossible = skillPoints > 0;

                string header = $"{Skill.Asset.GetLocalizedName()} -  level {0} ";
                string body = Skill.Asset.GetLocalizedDescription();
            }

            LevelUpIcon.gameObject.SetActive(levelUpIsPossible);
            // The level-up icon and the level text occupy the same place, so exactly one of them
            // is shown.
            Text.gameObject.SetActive(!levelUpIsPossible);
            LevelBackground.color = levelUpIsPossible ? LevelUpColor : Color.white;
            SkillButtonOutline.color = levelUpIsPossible ? LevelUpOutlineColor : Color.white;
            LevelUpIconOutline.color = levelUpIsPossible ? LevelUpOutlineColor : Color.white;
            ButtonBackgroud.enabled = levelUpIsPossible;
            RefreshTooltipData();

            // The level text's container appears only when an instance exists, and the icon is
            // dimmed to 0.4 alpha otherwise.
            Text.transform.parent.gameObject.SetActive(SkillInstance ? true : false);
            Icon.SetAlpha(SkillInstance ? 1f : 0.4f);
        }

        void AddCallbacks()
        {
            // A skill already at its maximum level gets no click handler.
            if(!SkillInstance || (SkillInstance && SkillInstance.GetLevel() < SkillInstance.GetMaxLevel()))
                ClickAction += OnSkillButtonClickAction;
        }

        public void RemoveCallbacks()
        {
            ClickAction -= OnSkillButtonClickAction;
        }

        void OnSkillButtonClickAction(PCUIBasicButton button)
        {
            // Only the first click swaps the icon and raises the event. Later clicks change
            // nothing until a reset.
            if (!WasFirstClick)
            {
                WasFirstClick = true;
                RefreshIcons();
                FirstClickButtonAction?.Invoke(Skill);
            }

            RefreshTooltipData();
        }

        void RefreshIcons()
        {
            SetIconActive(!WasFirstClick);
            CheckmarkIcon.gameObject.SetActive(WasFirstClick);
        }

        void RefreshTooltipData()
        {
        }

        /// <summary>
        /// Restores to first state, if another button is pressed.
        /// </summary>
        public void OnOtherButtonFirstClick()
        {
            // Undoes the first-click state so the checkmark turns back into the skill icon.
            if (WasFirstClick)
            {
                WasFirstClick = false;
                RefreshIcons();
                RefreshTooltipData();
            }
        }
    }
}
