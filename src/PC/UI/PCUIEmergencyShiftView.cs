/*
 * Toggle that switches the emergency shift of a building's workforce. Set takes the workforce from
 * the view model and syncs the toggle without raising its change event. ToggleEmergencyShift
 * writes the new value only when a workforce is set and the law manager reports extended shifts as
 * available, and then refreshes the tooltip and label text.
 */
using PC.Citizens;
using PC.ViewModels;
using PC.Laws;
using UnityEngine;
using Zenject;
using VM;
using VM.MVVM;

namespace PC.UI
{
    public class PCUIEmergencyShiftView : MonoBehaviour, IView<PCBuildingWorkforceViewModel>
    {
        PCBuildingWorkforceViewModel ViewModel;

        [Inject]
        private PCUICommonVisualDefinition VisualDefinition;

        [Inject]
        private PCLawManager LawManager;

        [SerializeField]
        private PCUIBasicToggle Toggle;

        [SerializeField]
        private PCBuildingWorkforceViewModel WorkforceViewModel;

        PCCitizenWorkforce Workforce;

        public void Set(PCBuildingWorkforceViewModel viewModel)
        {
            ViewModel = viewModel;
            Workforce = ViewModel.Workforce;

            // Passes true so the toggle's on state is copied from the workforce.
            RefreshToggleVisuals(true);
        }

        public void ToggleEmergencyShift(bool value)
        {
            if(!Workforce || !LawManager.GetState().IsAvailableExtendedShift)
            {
                return;
            }

            Workforce.IsEmergencyShiftEnabled = value;
            // Passes false because the toggle already shows the value that was just clicked.
            RefreshToggleVisuals(false);
        }

        private void RefreshToggleVisuals(bool setToggle)
        {
            if(Workforce == null)
            {
                return;
            }

            if(setToggle)
            {
                // SetIsOnWithoutNotify changes the state without invoking the toggle's
                // onValueChanged listeners.
                Toggle.Toggle.SetIsOnWithoutNotify(Workforce.IsEmergencyShiftEnabled);
            }

            // The last argument is a click hint, chosen from the current shift state.
            Toggle.FixedTooltip.Content<VMDescriptiveTooltipContent>().Setup("Emergency Shift", "When toggled extends working time by 30% in this Warehouse. This may casue citizens to have less time to fulfill their needs, and make them Overworked ( -30 Comfort ).", "", Workforce.IsEmergencyShiftEnabled ? "Click to turn off emergency shift" : "Click to start emergency shift");

            Toggle.Text = Workforce.IsEmergencyShiftEnabled ? "Emergency Shift On" : "Emergency Shift";
        }
    }
}
