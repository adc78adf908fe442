/*
 * Fills one skill icon with a sprite and a slot count shown as text, taken either from a citizen
 * skill's asset or from a given sprite.
 */
using PC.Citizens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUICitizenSkillIcon : MonoBehaviour
    {
        [SerializeField] private Image SkillIcon;
        [SerializeField] private TextMeshProUGUI SlotsCountLabel;

        public void Initialize(PCCitizenSkill citizenSkill, int slotsCount)
        {
            // A missing skill clears the sprite.
            SkillIcon.sprite = citizenSkill ? citizenSkill.Asset.GetIcon : null;
            SlotsCountLabel.SetText(slotsCount.ToString());
        }

        public void Initialize(Sprite icon, int slotsCount)
        {
            SkillIcon.sprite = icon;
            SlotsCountLabel.SetText(slotsCount.ToString());
        }
    }
}
