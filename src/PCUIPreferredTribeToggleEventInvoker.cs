/*
 * Keeps a tribe toggle in line with the workforce's preferred tribe, using SetIsOnWithoutNotify so
 * its listeners are not triggered. Assigning ThisToggleTribe refreshes the toggle, and disabling
 * resets it to off.
 */
using PC.Citizens;
using PC.ViewModels;
using UnityEngine;
using VM.UI;

public class PCUIPreferredTribeToggleEventInvoker : PCUIToggleEventInvoker
{
    [SerializeField] private PCBuildingWorkforceViewModel BuildingWorkforceViewModel;
    private PCCitizenTribe _ThisToggleTribe;

    private VMMultiGraphicToggle TribeToggle => this.ToggleItem as VMMultiGraphicToggle;

    public PCCitizenTribe ThisToggleTribe
    {
        get => _ThisToggleTribe;
        set
        {
            _ThisToggleTribe = value;
            // With no workforce bound, the toggle is shown off and no preference is read.
            if (!BuildingWorkforceViewModel.Workforce)
            {
                TribeToggle.SetIsOnWithoutNotify(false);
                return;
            }

            bool isToggled = BuildingWorkforceViewModel.Workforce.PreferredTribe == _ThisToggleTribe;
            // When this tribe is preferred but its experience has reached the maximum, the
            // preference is cleared through the workforce instead, and the toggle state is left as
            // it is in that branch.
            if (isToggled && _ThisToggleTribe.TribeExperience.ExperienceValue >= _ThisToggleTribe.TribeExperience.MaxExperienceValue)
            {
                BuildingWorkforceViewModel.Workforce.SetPreferredTribeAndInvokeEventChanged(null);
            }else
            {
                TribeToggle.SetIsOnWithoutNotify(isToggled);
            }
        }
    }

    private void OnDisable()
    {
        if (TribeToggle)
        {
            TribeToggle.SetIsOnWithoutNotify(false);
        }
    }
}
