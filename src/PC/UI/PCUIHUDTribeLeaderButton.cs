/*
 * Drives one tribe leader's portrait button on the HUD. A click on the avatar either opens the
 * tribe info window for this button's tribe or, if the tribes info and relations window is already
 * open, switches that window to this tribe. The button also listens to that window: when the
 * window is toggled or its main tribe changes, it resets the leader comment, the avatar-specific
 * objects and the window avatar toggle. The two portrait flags and the hide-animation event let
 * other code track when the portrait may be destroyed.
 */
using System;
using PC.Citizens;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;
using VM;
using VM.MVVM;
using VM.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIHUDTribeLeaderButton : MonoBehaviour
    {
        [SerializeField] private MVVMBindFixedTooltip LeaderTooltip;
        [SerializeField] public PCCitizenTribeViewModel TribeViewModel;
        [SerializeField] private PCCitizenTribeLeaderViewModel TribeLeaderViewModel;
        [SerializeField] public VMMultiGraphicToggle LeaderAvatarToggle;
        [SerializeField] public VMMultiGraphicToggle LeaderAvatarToggleForEventWindow;
        [SerializeField] public VMMultiGraphicToggle TribeWindowAvatarToggle;
        [SerializeField] public PCUIDOTweenTribeLeaderPortraitAnimations TribeLeaderPortraitAnimations;

        [SerializeField] private PCCoreEventTribeParameter ChangeTribeInTribeRelationsWindow;
        [SerializeField] private PCCoreEventTribeParameter OpenTribeInfoWindow;
        [SerializeField] private VMEventVoid CloseTribeInfoWindow;
        [SerializeField] private PCUITribeLeaderCommentView TribeLeaderCommentView;
        [Inject] private PCUITribesInfoAndRelationsView TribesInfoAndRelationsView;

        /// <summary>
        /// Public flags that portrait animation and cleanup code can set and read.
        /// </summary>
        public bool IsPortraitDuringDestroyAnimation;
        public bool IsPortraitWaitingForDestruction;

        public event Action<PCUIHUDTribeLeaderButton> EventHideLeaderAnimationFinished;

        /// <summary>
        /// True while the injected tribes info and relations view is shown; it decides between
        /// switching and opening in the click handlers.
        /// </summary>
        bool _TribesInfoAndRelationsViewOpened => TribesInfoAndRelationsView.IsShown;

        /// <summary>
        /// Each handler is removed before it is added, so enabling the button again does not
        /// subscribe it twice.
        /// </summary>
        private void OnEnable()
        {
            TribesInfoAndRelationsView.ToggleView -= ToggleVisualStateAndSetModel;
            TribesInfoAndRelationsView.ToggleView += ToggleVisualStateAndSetModel;
            TribesInfoAndRelationsView.EventMainTribeChanged -= CheckTribeAndSetState;
            TribesInfoAndRelationsView.EventMainTribeChanged += CheckTribeAndSetState;
        }

        /// <summary>
        /// While an event view is shown, the tooltip is hidden and disabled, and any leader comment
        /// is closed; once the event view closes, the tooltip is enabled again.
        /// </summary>
        public void OnEventViewShown(bool active)
        {
            LeaderTooltip.Hide();
            LeaderTooltip.enabled = !active;
            if (active) { TribeLeaderCommentView.Hide(); }
        }
        private void OnDestroy()
        {
            TribesInfoAndRelationsView.ToggleView -= ToggleVisualStateAndSetModel;
            TribesInfoAndRelationsView.EventMainTribeChanged -= CheckTribeAndSetState;
            TribeLeaderCommentView.UnbindFromEventsAndCancelCoroutine();
            EventHideLeaderAnimationFinished = null;
        }

        /// <summary>
        /// The tribe passed in is ignored; a main tribe change is always handled as if the window
        /// had been toggled on.
        /// </summary>
        private void CheckTribeAndSetState(PCCitizenTribe tribeSelected)
        {
            ToggleVisualStateAndSetModel(true);
        }

        /// <summary>
        /// The window avatar toggle is on only when the window is active and its view model shows
        /// this button's tribe. For example, with tribe A open in the window, A's button turns on
        /// and every other button turns off. SetIsOnWithoutNotify changes the state without calling
        /// the toggle's listeners.
        /// </summary>
        private void ToggleVisualStateAndSetModel(bool active)
        {
            if (active)
            {
                TribeLeaderCommentView.Hide();
            }
            if (TribeViewModel)
            {
                TribeViewModel.ToggleShowLeaderAvatarSpecificObjects(active);
            }

            PCTribeRelationsViewModel openWindowViewModel = TribesInfoAndRelationsView.WindowViewModel;

            if (active && openWindowViewModel && openWindowViewModel.TribeModel == TribeViewModel.Tribe)
            {
                TribeWindowAvatarToggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                TribeWindowAvatarToggle.SetIsOnWithoutNotify(false);
            }
        }
        public void AvatarSelected()
        {
            if (_TribesInfoAndRelationsViewOpened)
            {
                ChangeTribeInTribeRelationsWindow.Invoke(TribeViewModel.Tribe);
            }
            else
            {
                OpenTribeInfoWindow.Invoke(TribeViewModel.Tribe);
            }
        }
        /// <summary>
        /// The bool is not read; this does the same as AvatarSelected.
        /// </summary>
        public void ToggleAvatar(bool active)
        {

            if (_TribesInfoAndRelationsViewOpened)
            {
                ChangeTribeInTribeRelationsWindow.Invoke(TribeViewModel.Tribe);
            }
            else
            {
                OpenTribeInfoWindow.Invoke(TribeViewModel.Tribe);
            }
        }
        public void OnCommentButtonClick()
        {
            TribeViewModel.LeadersCommentsManager.GetState().TriggerTribeComment(TribeViewModel.Tribe);
        }

        /// <summary>
        /// Hides the leader toggle when active is true and shows it when false.
        /// </summary>
        public void ReverseActivateLeaderToggle(bool active) => LeaderAvatarToggle.gameObject.TrySetActive(!active);

        /// <summary>
        /// The flag is set before listeners run, so they already see the portrait as waiting for
        /// destruction.
        /// </summary>
        public void InvokeEventHideLeaderAnimationFinished()
        {
            IsPortraitWaitingForDestruction = true;
            EventHideLeaderAnimationFinished?.Invoke(this);
        }
    }
}
