/*
 * Task list panel that binds its view model to the notification manager in Initialize and hides
 * itself when the list becomes empty. Showing it hides other info panels, notifies ToggleView
 * listeners, logs telemetry, pauses toolbar selection updates and marks all tasks as seen. Hiding
 * reverses the listener, telemetry and toolbar steps once per opening. Uninstall, which also runs
 * from OnDestroy, drops the subscription and every reference.
 */
using System;
using PC;
using PC.Notifications;
using PC.TerrainGrid;
using PC.UI;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;
using Zenject;

public class PCUITaskListView : PCUIAnimatedPanelView
{
    //events
    public event Action<bool> ToggleView;

    //injects
    [Inject] private PCNotificationManager LogManager;
    [Inject] private PCTerrainGridSelectionController GridSelectionController;
    [Inject] public IUIController UIController;
    [Inject] protected PCTimeManager TimeManager;
    [Inject] private PCTelemetryManager TelemetryManager;
    
    //references
    public PCTaskListViewModel TaskListViewModel;
        
    public void Initialize()
    {
        // Unity's object test applies here: a missing or destroyed view model leaves the panel
        // unbound with nothing subscribed.
        if (TaskListViewModel == false) return;
        
        TaskListViewModel.Set(LogManager);
        TaskListViewModel.EventTaskListEmpty += Hide;
    }

    public override void Uninstall()
    {
        if (TaskListViewModel != null)
        {
            TaskListViewModel.EventTaskListEmpty -= Hide;
        }
        // Setting ToggleView to null removes every outside subscriber at once.
        ToggleView = null;
        UIController = null;
        TaskListViewModel = null;
        TaskListViewModel = null;
        GridSelectionController = null;
        LogManager = null;
        TelemetryManager = null;
        TimeManager = null;
        base.Uninstall();
    }

    protected override void OnDestroy()
    {
        Uninstall();
        base.OnDestroy();
    }
    
    public override void Show()
    {
        UIController.HideInfoPanels(this.gameObject, true);
        ToggleView?.Invoke(true);
        
        CallPanelToggleEventInTelemetry("Task list", true, TimeManager, TelemetryManager);
        
        if (PCUIToolbarSelectionController.Instance != null) PCUIToolbarSelectionController.Instance.PauseToolbarSelectionUpdate(true);
        
        // Tasks are marked as seen on every opening, before the base show runs.
        TaskListViewModel.SetAllElementAsSeenByPlayer();
        
        base.Show();
    }

    public override void Hide()
    {
        // Hide and HideContent both return when the panel is not shown. The false ToggleView call,
        // the telemetry close event and the toolbar resume therefore happen once per opening.
        if (IsShown == false) return;
        ResetContentAndCallHideEvents();

        base.Hide();
    }

    public override void HideContent(bool instant = false)
    {
        if (IsShown == false) return;
        ResetContentAndCallHideEvents();
        base.HideContent(instant);
    }

    private void ResetContentAndCallHideEvents()
    {
        ToggleView?.Invoke(false);
        
        CallPanelToggleEventInTelemetry("Task list", false, TimeManager, TelemetryManager);
        
        if (PCUIToolbarSelectionController.Instance != null) PCUIToolbarSelectionController.Instance.PauseToolbarSelectionUpdate(false);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // While this panel is enabled, the main RTS camera ignores mouse movement at the right
        // screen edge. OnDisable turns that lock off again.
        GridSelectionController.Get_Main_RTS_Camera.LockMouseRightEdgeCameraMove = true;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GridSelectionController.Get_Main_RTS_Camera.LockMouseRightEdgeCameraMove = false;
    }
}
