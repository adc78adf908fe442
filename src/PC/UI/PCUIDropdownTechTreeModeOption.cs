/*
 * Sets up one entry of the tech-tree mode dropdown on its first LateUpdate, then never again,
 * because IsInitialized is set at the end. It asks the modes view model whether the mode named by
 * the option's label text is locked. When it is locked, it fills a redirect button with either the
 * tech-tree perk or the law-tree perk that the view model returns. It then recolours the toggle to
 * show the lock state and fills the tooltip with the option name.
 */
using PC.ViewModels.Building;
using PC.Laws;
using PC.TechTree;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;
using VM.UI;

namespace PC.UI {
    public class PCUIDropdownTechTreeModeOption : MonoBehaviour {
        /// <summary>
        /// The colour components are written as 0–255 values divided by 255, matching Color's 0–1
        /// range.
        /// </summary>
        [SerializeField] Color UnlockedColor = new Color(189f / 255f, 191f / 255f, 177f / 255f);
        [SerializeField] Color LockedColor = new Color(236f / 255f, 67f / 255f, 34f / 255f);
        [SerializeField] Color UnlockedBgColor = new Color(73f / 255f, 78f / 255f , 29f / 255f, 0.8f);
        [SerializeField] Color LockedBgColor = new Color(236f / 255f, 67f / 255f, 34f / 255f, 0.8f);

        [SerializeField] private TextMeshProUGUI TechTreeModeOptionName;
        [SerializeField] private Toggle ThisToggle;
        [SerializeField] private PCBuildingModesViewModel TechTreeModesDropdownViewModel;
        [SerializeField] private ViewModels.PCEntryWithTechTreePerkViewModel RedirectTechTreeButtonViewModel;
        [SerializeField] private ViewModels.PCEntryWithLawTreePerkViewModel RedirectLawTreeButtonViewModel;
        [SerializeField] private VMFixedTooltip Tooltip;

        private bool IsInitialized;
        
        private void LateUpdate() {
            if (IsInitialized) {
                return;
            }
            // The mode is looked up by the option's displayed text, so the label must match what
            // IsModeLocked expects.
            var isLocked = TechTreeModesDropdownViewModel.IsModeLocked(TechTreeModeOptionName.text, out var techTreeToRedirect, out var lawTreePerkToRedirect);

            if (isLocked) {
                // When both perks are returned, only the tech-tree button is given a model.
                if (techTreeToRedirect) {
                    RedirectTechTreeButtonViewModel.Set(new ViewModels.PCEntryWithTechTreePerkModel() {
                        TechTreePerk = techTreeToRedirect
                    });
                } else if (lawTreePerkToRedirect) {
                    RedirectLawTreeButtonViewModel.Set(new ViewModels.PCEntryWithLawTreePerkModel() {
                        LawPerk = lawTreePerkToRedirect,
                        LawTreeAccessUnlocked = TechTreeModesDropdownViewModel.IsLawTreeUnlocked
                    });
                }
            }

            // Each redirect button is shown only when the mode is locked and its own perk was
            // returned.
            RedirectTechTreeButtonViewModel.gameObject.TrySetActive(isLocked && techTreeToRedirect);
            RedirectLawTreeButtonViewModel.gameObject.TrySetActive(isLocked && lawTreePerkToRedirect);

            SetColorsInToggle(isLocked);
            
            // Only the title is filled, with the option name; content, description and header are
            // left empty.
            Tooltip.Content<VMDescriptiveTooltipContent>().Setup(
                content: "",
                description: "",
                title: TechTreeModeOptionName.text,
                header: ""
            );
            IsInitialized = true;
        }

        private void SetColorsInToggle(bool isLocked) {
            // Nothing is recoloured unless the toggle is a VMMultiGraphicToggle.
            if (ThisToggle is VMMultiGraphicToggle multiGraphicToggle) {
                var bgColor = isLocked ? LockedBgColor : UnlockedBgColor;
                var textColor = isLocked ? LockedColor : UnlockedColor;
                // Only the first two additional graphics are changed: index 0 is the overlay and
                // index 1 is the text. Any further graphics keep their colours.
                for (var i = 0; i < multiGraphicToggle.AdditionalTargetGraphics.Length; ++i) {
                    if (i == 0) {
                        //Setting colors of that one gameObject that is used as colored overlay
                        //Animator's target color == normalColor needs to be 0 alpha, Animator's target color == highlightedColor should be the actual color with alpha > 0
                        //This way when target == highlighted we can normally highlight the tech button but it will instantly gray out when target == normal
                        multiGraphicToggle.AdditionalTargetGraphics[i].Colors.normalColor = new Color(bgColor.r, bgColor.g, bgColor.b, 0);
                        multiGraphicToggle.AdditionalTargetGraphics[i].Colors.highlightedColor = bgColor;
                    }

                    if (i == 1) {
                        //Setting the text to be of desired color
                        multiGraphicToggle.AdditionalTargetGraphics[i].Colors.normalColor = textColor;
                        // The text uses the same colour in the normal and on states, so it does
                        // not change when the toggle is selected.
                        multiGraphicToggle.AdditionalTargetGraphics[i].IsOnColor = textColor;
                    }
                }

                multiGraphicToggle.Refresh(true);
            }
        }
    }
}
