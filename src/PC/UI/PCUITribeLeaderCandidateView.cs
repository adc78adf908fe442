/*
 * Shows one leader candidate as a toggle in the leader selection list. Any change of the toggle
 * makes the selection view check again whether its accept button can be pressed.
 */
using PC.Citizens;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;
using VM.UI;
using Zenject;

namespace PC.UI
{
    public class PCUITribeLeaderCandidateView : PCUIView, IView<PCCitizenTribeLeaderViewModel>
    {
        [SerializeField] private VMMultiGraphicToggle Toggle;
        [SerializeField] private PCUITribeWindowLeaderSelect LeaderSelectView;
        private PCCitizenTribeLeaderViewModel ViewModel;
        /// <summary>
        /// Called by Zenject injection, so the listener is added once the dependencies are in
        /// place.
        /// </summary>
        [Inject]
        private void Initialize() => Toggle.onValueChanged.AddListener(ToggleClick);
        private void ToggleClick(bool a) => LeaderSelectView.CheckAcceptButtonInteractibility();
        public void Set(PCCitizenTribeLeaderViewModel viewModel)
        {
            ViewModel = viewModel;
            // Calling the value-changed listeners directly runs the accept-button check without
            // changing the toggle itself.
            Toggle.onValueChanged.Invoke(false);
        }
    }
}
