using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace PC.PCInput
{
    /// <summary>
    /// The game's input: events raised in the frame an action is pressed, the state of the mouse,
    /// keys, axes and controller for the current frame, the input mode, and the input contexts that
    /// views and regions push and pop.
    /// </summary>
    public interface IInputManager
    {
        #region Events

        event Action EventPauseMenu;
        event Action EventLoadingScreenESCHandling;
        event Action EventAnyButtonPressed;
        event Action UICancelButtonDown;

        /// <summary>
        /// The cancel that closes windows: on the press with keyboard and mouse, once the button
        /// has been held long with a joystick.
        /// </summary>
        event Action EventUICancelLongPress;

        /// <summary>
        /// A short cancel press with a joystick, released before it counts as long.
        /// </summary>
        event Action EventUIDeepCancel;

        event Action UISubmitButtonDown;
        event Action EventMainMenuSubmitButtonDown;
        event Action EventHigherSelectableButtonDown;
        event Action EventLowerSelectableButtonDown;

        /// <summary>
        /// The UI vertical axis in each frame it is not zero, with its value.
        /// </summary>
        event Action<float> NonZeroUIVertical;

        event Action EventEnterTooltipRegion;
        event Action EventEnterTooltipRegionAlternative;
        event Action CloseAllTooltipsDoublePressDown;
        event Action ToggleTooltipsLongPress;
        event Action EventToggleTechTreeButtonDown;
        event Action EventToggleLawTreeButtonDown;
        event Action EventToggleDistrictsButtonDown;
        event Action EventToggleClanSummaryButtonDown;
        event Action EventToggleClanRelationsButtonDown;
        event Action EventToggleChangeLeaderButtonDown;
        event Action EventToggleFiltersButtonDown;
        event Action EventCloseQuestsButtonDown;
        event Action EventFirstEventChoiceButtonDown;
        event Action EventSecondEventChoiceButtonDown;
        event Action EventThirdEventChoiceButtonDown;
        event Action EventFourthEventChoiceButtonDown;
        event Action EventFifthEventChoiceButtonDown;
        event Action EventConfirmEventChoiceButtonDown;
        event Action EventNextBuildingButtonDown;
        event Action EventPreviousBuildingButtonDown;
        event Action EventToolbarSelectionToggle;
        event Action EventToggleGamepadCursorButtonDown;

        /// <summary>
        /// Flips the gamepad debug info on each press and gives its new state.
        /// </summary>
        event Action<bool> EventToggleGamepadDebugInfo;

        /// <summary>
        /// Raised when the last active controller changes, true when it became a joystick.
        /// </summary>
        event Action<bool> EventActiveControllerChangedToJoystick;

        event Action ToggleBuildingPanel;
        event Action ToggleBuildingsToolbarButtonDown;
        event Action ToggleClusterDivideModeButtonDown;
        event Action TogglePauseUnpauseTime;
        event Action UIToggleVisiblilityButtonDown;
        event Action RotateBuildingButtonDown;
        event Action MassGathering;
        event Action CancelFlagButtonDown;
        event Action ActivateClusterToTransferButtonDown;
        event Action DebugCosnoleButtonDown;

        #endregion

        #region State

        Player GetPlayer { get; }

        bool IsJoystick { get; }

        EInputMode InputMode { get; set; }

        bool JoystickIsPreparedToBuild { get; set; }

        bool IsInUIMovementMode { get; }

        bool IsSimulatedCursorOverUIElement { get; }

        /// <summary>
        /// Over a UI object: the mouse with keyboard and mouse, the simulated cursor with a joystick.
        /// </summary>
        bool IsPointerOverGameObject { get; }

        bool IsCancel { get; }

        bool IsCancelDown { get; }

        /// <summary>
        /// The press of the action that cancels whatever mode is on (building, roads, scavenging).
        /// </summary>
        bool IsCancelAnyMode { get; }

        bool IsSubmit { get; }

        bool IsSubmitDown { get; }

        bool IsSubmitUp { get; }

        bool IsDelete { get; }

        bool IsGamepadSpecialAction { get; }

        bool IsLeftControl { get; }

        bool IsRightControl { get; }

        bool IsMouseLeftButton { get; }

        bool IsMouseLeftButtonDown { get; }

        bool IsMouseLeftButtonUp { get; }

        bool IsMouseRightButton { get; }

        bool IsMouseRightButtonDown { get; }

        bool IsMouseRightButtonUp { get; }

        /// <summary>
        /// The mouse movement in this frame, in pixels.
        /// </summary>
        Vector2 MouseAxis { get; }

        /// <summary>
        /// Whether the mouse moved in this frame by more than counts as holding still.
        /// </summary>
        bool MouseAxisExceedsInteractionThreshold { get; }

        Vector2 MoveAxisRawVector { get; }

        float ZoomCamera { get; }

        float GamepadCursorHorizontalAxisRaw { get; }

        float GamepadCursorVerticalAxisRaw { get; }

        void SetUIMovementMode(bool isInUIMovementMode);

        void SetIsSimulatedCursorOverUIElement(bool isOverUIElement);

        void DeselectAnyUiComponent();

        #endregion

        #region Contexts

        /// <summary>
        /// The pushed contexts with the objects that pushed them, the current one last.
        /// </summary>
        List<KeyValuePair<EInputContext, GameObject>> ContextStack { get; }

        EInputContext CurrentContext { get; }

        /// <summary>
        /// Pushes a context for its owner, over an earlier entry of the same pair.
        /// </summary>
        void EnableInputContext(EInputContext context, GameObject owner);

        /// <summary>
        /// Removes the owner's contexts; nothing happens if it has none.
        /// </summary>
        void DisableInputContext(GameObject owner);

        /// <summary>
        /// Enables a context's maps beside the current context until it is disabled.
        /// </summary>
        void EnableSecondaryInputContext(EInputContext context);

        void DisableSecondaryInputContext(EInputContext context);

        bool IsSecondaryContextActive(EInputContext context);

        /// <summary>
        /// Drops every pushed and secondary context, back to gameplay.
        /// </summary>
        void ResetInputContext();

        #endregion
    }
}
