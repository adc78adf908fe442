/*
 * Turns a Toggle's value changes into on and off events, then into separate visual events chosen
 * from the toggle's current state. The listener is attached in OnEnable and removed in OnDisable.
 * PreviousToggleState lets repeated values be ignored. With HandleToggleOnEnableStateChanged set,
 * enabling while on raises the on event, and disabling forces the toggle off unless the game is
 * reloading or quitting.
 */
using PC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PCUIToggleEventInvoker : MonoBehaviour
{
    public Toggle ToggleItem;

    [SerializeField] private UnityEvent EventToInvokeOnActive;
    [SerializeField] private UnityEvent EventToInvokeOnNotActive;
    [SerializeField] private bool SendEventOnlyWhenStateChanged;
    [SerializeField, Tooltip("When this option is enabled the script will send EventToInvokeOnActive on enable if the toggle is On and it will automatically set to Off on disable")]
    private bool HandleToggleOnEnableStateChanged;
    [SerializeField] private UnityEvent EventForVisualsToInvokeOnNotActive;
    [SerializeField] private UnityEvent EventForVisualsToInvokeOnActive;

    private bool PreviousToggleState;

    private void OnEnable()
    {
        // Baseline for change detection, taken at enable time because changes made while disabled
        // were not seen.
        this.PreviousToggleState = this.ToggleItem.isOn;
        
        this.ToggleItem.onValueChanged.AddListener(this.OnToggled);

        // Raises only the action event; visual events are not refreshed here.
        if (HandleToggleOnEnableStateChanged && this.ToggleItem.isOn)
        {
            EventToInvokeOnActive?.Invoke();
        }
    }

    private void OnDisable()
    {
        if (this.HandleToggleOnEnableStateChanged && !PCGameController.gameReloadingOrQuitting)
        {
            // Done while the listener is still attached, so OnToggled(false) runs and raises the
            // off and visual events; removing the listener first would skip them.
            this.ToggleItem.isOn = false;
        }

        this.ToggleItem.onValueChanged.RemoveListener(this.OnToggled);
    }

    public void OnToggled(bool active)
    {
        // E.g. previous state true and OnToggled(true) again: nothing is raised and visuals are
        // not refreshed.
        if (SendEventOnlyWhenStateChanged && this.PreviousToggleState == active)
        {
            return;
        }

        if (active)
        {
            EventToInvokeOnActive?.Invoke();
        }
        else
        {
            EventToInvokeOnNotActive?.Invoke();
        }

        // Updated even when deduplication is off, so enabling SendEventOnlyWhenStateChanged later
        // compares against the latest value.
        this.PreviousToggleState = active;
        
        this.RefreshOnOffVisualsBasedOnActiveStatus();
    }

    /// <summary>
    /// Chooses from the toggle's live isOn, not from any argument, so it can also be called on its
    /// own to resync visuals.
    /// </summary>
    public void RefreshOnOffVisualsBasedOnActiveStatus()
    {
        if (this.ToggleItem.isOn)
        {
            EventForVisualsToInvokeOnActive?.Invoke();
        }
        else
        {
            EventForVisualsToInvokeOnNotActive?.Invoke();
        }
    }

    /// <summary>
    /// Changes the toggle silently, so action events and PreviousToggleState are untouched and only
    /// visuals update.
    /// </summary>
    public void SetIsOnWithoutModifyAndRefreshVisuals(bool active)
    {
        this.ToggleItem.SetIsOnWithoutNotify(active);
        this.RefreshOnOffVisualsBasedOnActiveStatus();
    }
}
