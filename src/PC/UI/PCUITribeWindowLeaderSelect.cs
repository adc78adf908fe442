using System;
using System.Linq;
using PC.Citizens;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;
using VM;
using VM.MVVM;

namespace PC.UI
{
    public class PCUITribeWindowLeaderSelect : PCUIView, IView<PCCitizenTribeViewModel>
    {
        [SerializeField] private ToggleGroup LeaderSelectToggles;
        [SerializeField] private Button AcceptChangeButton;
        PCCitizenTribeViewModel ViewModel;
        PCCitizenTribe Tribe;
        public Action EventLeaderSelectionChanged;
        [SerializeField] private VMEventVoid CoreEventTribeLeaderChangedByPlayer;

        public override void Show()
        {
            base.Show();
            CheckAcceptButtonInteractibility();
        }


        public void OnLeaderSelectionChanged()
        {
            EventLeaderSelectionChanged?.Invoke();
        }
        public void CheckAcceptButtonInteractibility()
        {
            AcceptChangeButton.interactable = LeaderSelectToggles.AnyTogglesOn();
        }

        public void Set(PCCitizenTribeViewModel viewModel)
        {
            ViewModel = viewModel;
            Tribe = ViewModel.Tribe;
        }


        public void AcceptLeaderSelect()
        {
            if (!Tribe.TribeLeaderManager.TryChangeTribeLeader(GetSelectedLeader()))
            {

#if DEVELOPMENT_BUILD || UNITY_EDITOR
                Debug.Log("No candidate selected");
#endif
            }
            else
            {
                if (CoreEventTribeLeaderChangedByPlayer != null)
                {
                    CoreEventTribeLeaderChangedByPlayer.Invoke();
                }
            }
            InvokeHide();
        }
        public void DeclineLeaderSelect()
        {

            if (LeaderSelectToggles.AnyTogglesOn())
            {
                LeaderSelectToggles.NotifyToggleOn(SelectedToggle, false);
            }

            InvokeHide();
        }


        private void InvokeHide()
        {
            EventHide?.Invoke();
        }


        public event Action EventHide;

        public override void Hide()
        {
            LeaderSelectToggles.SetAllTogglesOff(true);
            base.Hide();
        }

        private Toggle SelectedToggle => LeaderSelectToggles.ActiveToggles().FirstOrDefault();

        public PCCitizenLeader GetSelectedLeader()
        {
            var toggle = SelectedToggle;
            if (toggle)
            {
                return toggle.GetComponent<PCCitizenTribeLeaderViewModel>().Leader;
            }
            return null;
        }

    }
}
