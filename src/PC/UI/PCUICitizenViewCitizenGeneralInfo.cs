/*
 * Shows one citizen's general details: a profession label, a portrait, the tribe's colour on the
 * flag, and one label per tribe skill. Set swaps the event subscriptions from the previous citizen
 * to the new one, then fills every part. Skill labels are kept in a pool that starts with the
 * prefab label itself and grows on demand. After Set, a change in the tribe's skill points redraws
 * the skill rows, and a workplace change redraws the profession text.
 */
using System.Collections.Generic;
using PC.Citizens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;

namespace PC.UI
{
    public class PCUICitizenViewCitizenGeneralInfo : PCUIView
    {
        [SerializeField] private PCUIBasicLabel GeneralInfoLabel;
        [SerializeField] private Image          TribeFlag;
        [SerializeField] private Image          Portrait;
        [SerializeField] private PCUIBasicLabel SkillPrefab;

        /// <summary>
        /// Reusable skill labels, in display order; filled lazily by RefreshSkills and never
        /// shrunk.
        /// </summary>
        private List<PCUIBasicLabel> SkillsElements = new();

        private PCCitizen Citizen;

        

        public void Set(PCCitizen citizen, Sprite citizenPortrait)
        {
            // Unsubscribe before Citizen is overwritten, so the handlers are removed from the
            // previous citizen's events and it can no longer trigger refreshes on this view.
            RemoveCallbacks();
            Citizen = citizen;

            RefreshProfessionInfo();


            Portrait.sprite = citizenPortrait;
            TribeFlag.color = citizen.Tribe.MainColor;

            RefreshSkills();
            AddCallbacks();
        }

        private void RefreshProfessionInfo()
        {
            GeneralInfoLabel.SetValue(GetCitizenProfession());
        }

        private void RefreshSkills()
        {
            // The prefab label in the scene is the first pooled element, so one skill needs no new
            // instance.
            if (!SkillsElements.Contains(SkillPrefab)) SkillsElements.Add(SkillPrefab);
            var count = 0;
            foreach (var skillIntance in Citizen.Tribe.GetSkills())
            {
                // Reuse the pooled label at this position, or create a new one under the prefab's
                // parent when the pool is too short. For example, with a pool of 1 and three
                // skills, indices 1 and 2 are created and appended.
                var skillElement = SkillsElements.Count <= count ? Factory.Create(SkillPrefab, SkillPrefab.transform.parent) : SkillsElements[count];
                if (SkillsElements.Count <= count) SkillsElements.Add(skillElement);


                skillElement.SetIcon(skillIntance.GetSkill().Asset.GetIcon);
                skillElement.SetValue(skillIntance.GetLevel().ToString());
                new Dictionary<string, string>().Add("LevelNumber", skillIntance.GetLevel().ToString());
                
                skillElement.gameObject.SetActive(true);
                count++;
            }

            // The pool and the number of labels filled in this pass go to Deactivate.
            this.Deactivate(SkillsElements, count);
        }

        private string GetCitizenProfession()
        {
            return "";
        }



        private void AddCallbacks()
        {
            // Without a current citizen there is nothing to subscribe to, which also covers the
            // first Set call.
            if (!Citizen) return;
            Citizen.Tribe.TribeSkills.SkillPointsCountChangedAction  += OnSkillPointsCountChangedAction;
            Citizen.EventNonSerializedWorkplaceChanged += OnEventWorkplaceChangedAction;
        }

        public void RemoveCallbacks()
        {
            if (!Citizen) return;
            Citizen.Tribe.TribeSkills.SkillPointsCountChangedAction  -= OnSkillPointsCountChangedAction;
            Citizen.EventNonSerializedWorkplaceChanged -= OnEventWorkplaceChangedAction;
        }

        private void OnSkillPointsCountChangedAction() => RefreshSkills();

        private void OnEventWorkplaceChangedAction() => RefreshProfessionInfo();
    }
}
