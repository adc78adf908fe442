using System;
using PC.Citizens;
using PC.UI;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The in-game UI's root as the views and controllers see it: which windows are open, the
    /// default tooltip, and hiding groups of panels.
    /// </summary>
    public interface IUIController
    {
        /// <summary>
        /// The window that <see cref="HideWindows"/> leaves open.
        /// </summary>
        public enum EWindowTypeToNotHide
        {
            None,
            Laws,
            Technologies,
            TribesInfoAndRelations,
            Expedition
        }

        event Action EventUiRevealedOnStart;

        PCUIBuildingDetailsView StructureDetailsView4K { get; }
        bool IsUiHidden { get; set; }
        bool AnimationForBlockPauseMenuActive { get; set; }
        bool WasAnyWindowActiveThisFrame { get; set; }
        bool WasAnySettingsWindowActiveThisFrame { get; set; }
        bool AnyTransitionWindowToggleActive { get; }

        bool OnboardingWindowActive();
        bool EventWindowActive();
        bool AnyWindowActive();
        bool AnyFullscreenWindowActive();
        bool TribesAndRelationsActive();
        bool SaveOrLoadMenuActive();
        bool QuestWindowActive();
        bool IsChapterViewActive();
        bool AnySettingsWindowActive();

        void HideWindows(EWindowTypeToNotHide windowToRemainShown = EWindowTypeToNotHide.None);
        void HideInfoPanels(GameObject caller = null, bool instant = false);
        void HideViewPanels();
        void HideDefaultTooltip();
        void ShowDefaultTooltip(string title = "", string additionalInfo = "", string header = "", string description = "");
        void OpenTribeWindow(PCCitizenTribe tribe);
    }
}
