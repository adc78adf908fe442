/*
 * Keeps the HUD's tribe button strip tied to the tribes manager view model, and turns its toggles
 * off when the tribe window closes. Initialize and Refresh take the same path, which hands the
 * view model a null manager.
 */
using PC.Citizens;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIHUDTribeButtonsView : PCUIView
    {
        [SerializeField]
        PCCitizenTribesManagerViewModel CitizenTribesManagerViewModel;
        [SerializeField] private ToggleGroup ToggleGroup;

        public void Initialize(IUIController controller)
        {
            SetViewModel(null);
        }

        public void Refresh()
        {
            SetViewModel(null);
        }

        /// <summary>
        /// The tribe argument is not read: every call passes a null manager to the view model.
        /// </summary>
        void SetViewModel(PCCitizenTribe a = null)
        {
            CitizenTribesManagerViewModel.Set((PCCitizenManager)null);
        }

        /// <summary>
        /// Passing false turns the toggles off without raising their value-changed callbacks.
        /// </summary>
        private void OnTribeWindowHidden()
        {
            ToggleGroup.SetAllTogglesOff(false);
        }
    }
}
