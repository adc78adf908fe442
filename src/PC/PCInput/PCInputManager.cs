/*
 * Wraps the first Rewired player: Awake fetches it and applies the map categories. Each Update
 * turns every named action's button-down into its C# event, along with double-press, long-press,
 * axis and controller-change events. Which actions can fire is set by Rewired map categories named
 * after EInputContext values. These come from a stack of context and owner entries whose top is
 * the current context, plus a set of secondary contexts, plus a Development category enabled only
 * in development builds. Every change to the stack or the secondary set reapplies the categories
 * at once.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PC.PCInput
{
    /// <summary>
    /// Reads the first Rewired player each frame and raises the events of the actions pressed. The
    /// current context (the top of the context stack, gameplay when it is empty), the secondary
    /// contexts and, in development builds, the Development category decide which of the player's
    /// map categories are enabled.
    /// </summary>
    public class PCInputManager : MonoBehaviour, IInputManager
    {
        #region Actions

        /// <summary>
        /// These strings are looked up by name in the Rewired input setup, so they must match the
        /// action and category names defined there.
        /// </summary>
        private const string PauseMenuAction = "PauseMenu";
        private const string LoadingScreenESCAction = "LoadingScreenESC";
        private const string UICancelAction = "UICancel";
        private const string UISubmitAction = "UISubmit";
        private const string MainMenuSubmitAction = "MainMenuSubmit";
        private const string HigherSelectableAction = "HigherSelectable";
        private const string LowerSelectableAction = "LowerSelectable";
        private const string UIVerticalAction = "UIVertical";
        private const string TooltipAction = "Tooltip";
        private const string TooltipAlternativeAction = "TooltipAlternative";
        private const string ToggleTechTreeAction = "ToggleTechTree";
        private const string ToggleLawTreeAction = "ToggleLawTree";
        private const string ToggleDistrictsAction = "ToggleDistricts";
        private const string ToggleClanSummaryAction = "ToggleClanSummary";
        private const string ToggleClanRelationsAction = "ToggleClanRelations";
        private const string ToggleChangeLeaderAction = "ToggleChangeLeader";
        private const string ToggleFiltersAction = "ToggleFilters";
        private const string CloseQuestsAction = "CloseQuests";
        private const string FirstEventChoiceAction = "FirstEventChoice";
        private const string SecondEventChoiceAction = "SecondEventChoice";
        private const string ThirdEventChoiceAction = "ThirdEventChoice";
        private const string FourthEventChoiceAction = "FourthEventChoice";
        private const string FifthEventChoiceAction = "FifthEventChoice";
        private const string ConfirmEventChoiceAction = "ConfirmEventChoice";
        private const string NextBuildingAction = "NextBuilding";
        private const string PreviousBuildingAction = "PreviousBuilding";
        private const string ToolbarSelectionToggleAction = "ToolbarSelectionToggle";
        private const string ToggleGamepadCursorAction = "ToggleGamepadCursor";
        private const string ToggleGamepadDebugInfoAction = "ToggleGamepadDebugInfo";
        private const string ToggleBuildingPanelAction = "ToggleBuildingPanel";
        private const string ToggleBuildingsToolbarAction = "ToggleBuildingsToolbar";
        private const string ToggleClusterDivideModeAction = "ToggleClusterDivideMode";
        private const string TogglePauseUnpauseTimeAction = "TogglePauseUnpauseTime";
        private const string UIToggleVisibilityAction = "UIToggleVisibility";
        private const string RotateBuildingAction = "RotateBuilding";
        private const string MassGatheringAction = "MassGathering";
        private const string CancelFlagAction = "CancelFlag";
        private const string ActivateClusterToTransferAction = "ActivateClusterToTransfer";
        private const string DebugConsoleAction = "DebugConsole";
        private const string CancelAnyModeAction = "CancelAnyMode";
        private const string DeleteAction = "DeleteSelected";
        private const string GamepadSpecialActionAction = "GamepadSpecialAction";
        private const string MoveHorizontalAction = "MoveHorizontal";
        private const string MoveVerticalAction = "MoveVertical";
        private const string ZoomCameraAction = "ZoomCamera";
        private const string GamepadCursorHorizontalAction = "GamepadCursorHorizontal";
        private const string GamepadCursorVerticalAction = "GamepadCursorVertical";
        /// <summary>
        /// A map category switched by build type, apart from the context rules.
        /// </summary>
        private const string DevelopmentCategory = "Development";

        #endregion

        /// <summary>
        /// Seconds a joystick button is held for a long press.
        /// </summary>
        [SerializeField] private float LongPressTime = 0.8f;

        /// <summary>
        /// Most seconds between the two presses of a double press.
        /// </summary>
        [SerializeField] private float DoublePressSpeed = 0.3f;

        /// <summary>
        /// Pixels the mouse may move in a frame and still count as holding still.
        /// </summary>
        [SerializeField] private float MouseInteractionThreshold = 2f;

        /// <summary>
        /// Contexts whose categories stay on alongside the current one; each appears at most once.
        /// </summary>
        private readonly List<EInputContext> SecondaryContexts = new List<EInputContext>();
        /// <summary>
        /// Reused for every UI raycast, so no new list is made per query.
        /// </summary>
        private readonly List<RaycastResult> RaycastResults = new List<RaycastResult>();
        /// <summary>
        /// Controller type seen at the last Update, so the change event fires only when it flips.
        /// </summary>
        private bool WasJoystick;
        /// <summary>
        /// Whether the current cancel press has already raised EventUICancelLongPress. It blocks a
        /// second long-press event and the deep cancel on release.
        /// </summary>
        private bool CancelLongPressRaised;
        /// <summary>
        /// Flipped by the ToggleGamepadDebugInfo action; starts off.
        /// </summary>
        private bool ShowGamepadDebugInfo;

        #region Events

        public event Action EventPauseMenu;
        public event Action EventLoadingScreenESCHandling;
        public event Action EventAnyButtonPressed;
        public event Action UICancelButtonDown;
        public event Action EventUICancelLongPress;
        public event Action EventUIDeepCancel;
        public event Action UISubmitButtonDown;
        public event Action EventMainMenuSubmitButtonDown;
        public event Action EventHigherSelectableButtonDown;
        public event Action EventLowerSelectableButtonDown;
        public event Action<float> NonZeroUIVertical;
        public event Action EventEnterTooltipRegion;
        public event Action EventEnterTooltipRegionAlternative;
        public event Action CloseAllTooltipsDoublePressDown;
        public event Action ToggleTooltipsLongPress;
        public event Action EventToggleTechTreeButtonDown;
        public event Action EventToggleLawTreeButtonDown;
        public event Action EventToggleDistrictsButtonDown;
        public event Action EventToggleClanSummaryButtonDown;
        public event Action EventToggleClanRelationsButtonDown;
        public event Action EventToggleChangeLeaderButtonDown;
        public event Action EventToggleFiltersButtonDown;
        public event Action EventCloseQuestsButtonDown;
        public event Action EventFirstEventChoiceButtonDown;
        public event Action EventSecondEventChoiceButtonDown;
        public event Action EventThirdEventChoiceButtonDown;
        public event Action EventFourthEventChoiceButtonDown;
        public event Action EventFifthEventChoiceButtonDown;
        public event Action EventConfirmEventChoiceButtonDown;
        public event Action EventNextBuildingButtonDown;
        public event Action EventPreviousBuildingButtonDown;
        public event Action EventToolbarSelectionToggle;
        public event Action EventToggleGamepadCursorButtonDown;
        public event Action<bool> EventToggleGamepadDebugInfo;
        public event Action<bool> EventActiveControllerChangedToJoystick;
        public event Action ToggleBuildingPanel;
        public event Action ToggleBuildingsToolbarButtonDown;
        public event Action ToggleClusterDivideModeButtonDown;
        public event Action TogglePauseUnpauseTime;
        public event Action UIToggleVisiblilityButtonDown;
        public event Action RotateBuildingButtonDown;
        public event Action MassGathering;
        public event Action CancelFlagButtonDown;
        public event Action ActivateClusterToTransferButtonDown;
        public event Action DebugCosnoleButtonDown;

        #endregion

        #region State

        /// <summary>
        /// Set in Awake, so every input property here can be read only after it.
        /// </summary>
        public Player GetPlayer { get; private set; }

        /// <summary>
        /// Follows the controller used last, so a single mouse or keyboard press turns this back to
        /// false.
        /// </summary>
        public bool IsJoystick => GetPlayer.controllers.GetLastActiveController().type == ControllerType.Joystick;

        public EInputMode InputMode { get; set; }

        public bool JoystickIsPreparedToBuild { get; set; }

        public bool IsInUIMovementMode { get; private set; }

        public bool IsSimulatedCursorOverUIElement { get; private set; }

        public bool IsPointerOverGameObject
        {
            get
            {
                // With a joystick the answer is the flag given to
                // SetIsSimulatedCursorOverUIElement. Without a joystick and without an EventSystem
                // it is false.
                if (IsJoystick || EventSystem.current == null)
                {
                    return IsJoystick && IsSimulatedCursorOverUIElement;
                }
                // RaycastAll clears the list before filling it, so hits from an earlier query do
                // not carry over; any hit at the mouse position counts.
                EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Mouse.screenPosition }, RaycastResults);
                return RaycastResults.Count > 0;
            }
        }

        /// <summary>
        /// Held state; the Down and Up variants below are true only on the frame the button
        /// changes.
        /// </summary>
        public bool IsCancel => GetPlayer.GetButton(UICancelAction);

        public bool IsCancelDown => GetPlayer.GetButtonDown(UICancelAction);

        public bool IsCancelAnyMode => GetPlayer.GetButtonDown(CancelAnyModeAction);

        public bool IsSubmit => GetPlayer.GetButton(UISubmitAction);

        public bool IsSubmitDown => GetPlayer.GetButtonDown(UISubmitAction);

        public bool IsSubmitUp => GetPlayer.GetButtonUp(UISubmitAction);

        public bool IsDelete => GetPlayer.GetButton(DeleteAction);

        public bool IsGamepadSpecialAction => GetPlayer.GetButton(GamepadSpecialActionAction);

        /// <summary>
        /// The control keys are read from the keyboard directly rather than through actions, so
        /// they do not depend on which map categories are enabled.
        /// </summary>
        public bool IsLeftControl => GetPlayer.controllers.Keyboard.GetKey(KeyCode.LeftControl);

        public bool IsRightControl => GetPlayer.controllers.Keyboard.GetKey(KeyCode.RightControl);

        /// <summary>
        /// Button 0 is the left mouse button and 1 the right, read straight from the mouse
        /// controller.
        /// </summary>
        public bool IsMouseLeftButton => Mouse.GetButton(0);

        public bool IsMouseLeftButtonDown => Mouse.GetButtonDown(0);

        public bool IsMouseLeftButtonUp => Mouse.GetButtonUp(0);

        public bool IsMouseRightButton => Mouse.GetButton(1);

        public bool IsMouseRightButtonDown => Mouse.GetButtonDown(1);

        public bool IsMouseRightButtonUp => Mouse.GetButtonUp(1);

        public Vector2 MouseAxis => Mouse.screenPositionDelta;

        /// <summary>
        /// With the default of 2 pixels, a delta of (1, 1), about 1.41 long, stays under the
        /// threshold, while (2, 1), about 2.24, exceeds it.
        /// </summary>
        public bool MouseAxisExceedsInteractionThreshold => MouseAxis.magnitude > MouseInteractionThreshold;

        /// <summary>
        /// The two axes are combined without normalising, so diagonal input can reach a length of
        /// about 1.41.
        /// </summary>
        public Vector2 MoveAxisRawVector => new Vector2(GetPlayer.GetAxis(MoveHorizontalAction), GetPlayer.GetAxis(MoveVerticalAction));

        public float ZoomCamera => GetPlayer.GetAxis(ZoomCameraAction);

        public float GamepadCursorHorizontalAxisRaw => GetPlayer.GetAxis(GamepadCursorHorizontalAction);

        public float GamepadCursorVerticalAxisRaw => GetPlayer.GetAxis(GamepadCursorVerticalAction);

        private Rewired.Mouse Mouse => GetPlayer.controllers.Mouse;

        public void SetUIMovementMode(bool isInUIMovementMode)
        {
            IsInUIMovementMode = isInUIMovementMode;
        }

        public void SetIsSimulatedCursorOverUIElement(bool isOverUIElement)
        {
            IsSimulatedCursorOverUIElement = isOverUIElement;
        }

        public void DeselectAnyUiComponent()
        {
            // Skipped while the EventSystem is already changing its selection, since Unity refuses
            // a new selection during that.
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        #endregion

        #region Contexts

        /// <summary>
        /// Each entry pairs a context with the GameObject that enabled it, so entries can be
        /// removed by owner; the last entry is the current context.
        /// </summary>
        public List<KeyValuePair<EInputContext, GameObject>> ContextStack { get; } = new List<KeyValuePair<EInputContext, GameObject>>();

        public EInputContext CurrentContext => ContextStack.Count > 0 ? ContextStack[ContextStack.Count - 1].Key : EInputContext.Gameplay;

        public void EnableInputContext(EInputContext context, GameObject owner)
        {
            // Enabling the same context again for the same owner moves it to the top instead of
            // adding a duplicate. One owner can still hold several different contexts.
            ContextStack.RemoveAll(entry => entry.Key == context && entry.Value == owner);
            ContextStack.Add(new KeyValuePair<EInputContext, GameObject>(context, owner));
            ApplyContexts();
        }

        public void DisableInputContext(GameObject owner)
        {
            // Removes every context this owner pushed, wherever it sits in the stack, and
            // reapplies only if something was removed.
            if (ContextStack.RemoveAll(entry => entry.Value == owner) > 0)
            {
                ApplyContexts();
            }
        }

        public void EnableSecondaryInputContext(EInputContext context)
        {
            // Duplicates are ignored, so a single disable undoes any number of enables.
            if (!SecondaryContexts.Contains(context))
            {
                SecondaryContexts.Add(context);
                ApplyContexts();
            }
        }

        public void DisableSecondaryInputContext(EInputContext context)
        {
            if (SecondaryContexts.Remove(context))
            {
                ApplyContexts();
            }
        }

        /// <summary>
        /// Whether the context's maps are on beside the gameplay ones: enabled as a secondary
        /// context, or the current context.
        /// </summary>
        public bool IsSecondaryContextActive(EInputContext context) => SecondaryContexts.Contains(context) || CurrentContext == context;

        public void ResetInputContext()
        {
            // Afterwards only the Gameplay category, as the current context, is on, plus
            // Development in development builds.
            ContextStack.Clear();
            SecondaryContexts.Clear();
            ApplyContexts();
        }

        /// <summary>
        /// One map category for each context, in the order of EInputContext, then Development.
        /// </summary>
        private void ApplyContexts()
        {
            EInputContext current = CurrentContext;
            foreach (EInputContext context in Enum.GetValues(typeof(EInputContext)))
            {
                // Every context's category is set on each call, so contexts that left the stack or
                // the secondary set are switched off. When the current context is FLAG_ALL, every
                // category is enabled.
                bool enabled = current == EInputContext.FLAG_ALL || context == current || SecondaryContexts.Contains(context);
                // The category name is the enum value's name, so each context needs a Rewired map
                // category spelled the same.
                GetPlayer.controllers.maps.SetMapsEnabled(enabled, context.ToString());
            }
            // Debug.isDebugBuild is true in the editor and in development builds, false in release
            // builds.
            GetPlayer.controllers.maps.SetMapsEnabled(Debug.isDebugBuild, DevelopmentCategory);
        }

        #endregion

        private void Awake()
        {
            // Taken once here; every later read in this class goes through this player.
            GetPlayer = ReInput.players.GetPlayer(0);
            // Seeds the last controller type so that no change event fires on the first frame.
            WasJoystick = IsJoystick;
            // Applies the empty-stack state: Gameplay, plus Development in development builds.
            ApplyContexts();
        }

        private void Update()
        {
            if (IsJoystick != WasJoystick)
            {
                WasJoystick = IsJoystick;
                // Passes true when the player switches to a joystick and false when switching
                // away.
                EventActiveControllerChangedToJoystick?.Invoke(WasJoystick);
            }

            // The order of the calls below is the order in which handlers run when several buttons
            // go down in the same frame.
            Raise(PauseMenuAction, EventPauseMenu);
            Raise(LoadingScreenESCAction, EventLoadingScreenESCHandling);
            UpdateCancel();
            Raise(UISubmitAction, UISubmitButtonDown);
            Raise(MainMenuSubmitAction, EventMainMenuSubmitButtonDown);
            Raise(HigherSelectableAction, EventHigherSelectableButtonDown);
            Raise(LowerSelectableAction, EventLowerSelectableButtonDown);
            // Raised on every frame the axis is non-zero, not only when it changes.
            float uiVertical = GetPlayer.GetAxis(UIVerticalAction);
            if (uiVertical != 0f)
            {
                NonZeroUIVertical?.Invoke(uiVertical);
            }

            Raise(TooltipAction, EventEnterTooltipRegion);
            // One tooltip button can raise three events: the plain press, a second press within
            // DoublePressSpeed (0.3 s by default), and a hold reaching LongPressTime (0.8 s by
            // default) on a later frame.
            if (GetPlayer.GetButtonDoublePressDown(TooltipAction, DoublePressSpeed))
            {
                CloseAllTooltipsDoublePressDown?.Invoke();
            }
            if (GetPlayer.GetButtonTimedPressDown(TooltipAction, LongPressTime))
            {
                ToggleTooltipsLongPress?.Invoke();
            }
            Raise(TooltipAlternativeAction, EventEnterTooltipRegionAlternative);

            Raise(ToggleTechTreeAction, EventToggleTechTreeButtonDown);
            Raise(ToggleLawTreeAction, EventToggleLawTreeButtonDown);
            Raise(ToggleDistrictsAction, EventToggleDistrictsButtonDown);
            Raise(ToggleClanSummaryAction, EventToggleClanSummaryButtonDown);
            Raise(ToggleClanRelationsAction, EventToggleClanRelationsButtonDown);
            Raise(ToggleChangeLeaderAction, EventToggleChangeLeaderButtonDown);
            Raise(ToggleFiltersAction, EventToggleFiltersButtonDown);
            Raise(CloseQuestsAction, EventCloseQuestsButtonDown);
            Raise(FirstEventChoiceAction, EventFirstEventChoiceButtonDown);
            Raise(SecondEventChoiceAction, EventSecondEventChoiceButtonDown);
            Raise(ThirdEventChoiceAction, EventThirdEventChoiceButtonDown);
            Raise(FourthEventChoiceAction, EventFourthEventChoiceButtonDown);
            Raise(FifthEventChoiceAction, EventFifthEventChoiceButtonDown);
            Raise(ConfirmEventChoiceAction, EventConfirmEventChoiceButtonDown);
            Raise(NextBuildingAction, EventNextBuildingButtonDown);
            Raise(PreviousBuildingAction, EventPreviousBuildingButtonDown);
            Raise(ToolbarSelectionToggleAction, EventToolbarSelectionToggle);
            Raise(ToggleGamepadCursorAction, EventToggleGamepadCursorButtonDown);
            // Handled here rather than by Raise because the flag flips and its new value is passed
            // to listeners.
            if (GetPlayer.GetButtonDown(ToggleGamepadDebugInfoAction))
            {
                ShowGamepadDebugInfo = !ShowGamepadDebugInfo;
                EventToggleGamepadDebugInfo?.Invoke(ShowGamepadDebugInfo);
            }
            Raise(ToggleBuildingPanelAction, ToggleBuildingPanel);
            Raise(ToggleBuildingsToolbarAction, ToggleBuildingsToolbarButtonDown);
            Raise(ToggleClusterDivideModeAction, ToggleClusterDivideModeButtonDown);
            Raise(TogglePauseUnpauseTimeAction, TogglePauseUnpauseTime);
            Raise(UIToggleVisibilityAction, UIToggleVisiblilityButtonDown);
            Raise(RotateBuildingAction, RotateBuildingButtonDown);
            Raise(MassGatheringAction, MassGathering);
            Raise(CancelFlagAction, CancelFlagButtonDown);
            Raise(ActivateClusterToTransferAction, ActivateClusterToTransferButtonDown);
            Raise(DebugConsoleAction, DebugCosnoleButtonDown);

            // The keyboard is also checked on its own, so keys that no action uses still count as
            // a press.
            if (GetPlayer.GetAnyButtonDown() || GetPlayer.controllers.Keyboard.GetAnyButtonDown())
            {
                EventAnyButtonPressed?.Invoke();
            }
        }

        /// <summary>
        /// Cancel goes down as UICancelButtonDown. With keyboard and mouse the press is also the
        /// window-closing cancel; with a joystick that comes once it has been held long, and a
        /// shorter press gives a deep cancel when it is released.
        /// </summary>
        private void UpdateCancel()
        {
            if (GetPlayer.GetButtonDown(UICancelAction))
            {
                UICancelButtonDown?.Invoke();
                // Reset on every new press. For keyboard and mouse it is set at once, which also
                // stops the deep cancel when the button is released.
                CancelLongPressRaised = !IsJoystick;
                if (CancelLongPressRaised)
                {
                    EventUICancelLongPress?.Invoke();
                }
            }
            else if (!CancelLongPressRaised && GetPlayer.GetButtonTimedPressDown(UICancelAction, LongPressTime))
            {
                // With a joystick, holding for 1 s raises this at 0.8 s and nothing on release,
                // while a 0.5 s tap raises only the deep cancel when let go.
                CancelLongPressRaised = true;
                EventUICancelLongPress?.Invoke();
            }
            // A press that goes down and up within one frame on keyboard has already set the flag,
            // so it gives no deep cancel.
            if (!CancelLongPressRaised && GetPlayer.GetButtonUp(UICancelAction))
            {
                EventUIDeepCancel?.Invoke();
            }
        }

        private void Raise(string actionName, Action handler)
        {
            // The event is passed by value, so its subscribers are taken as they are at the call,
            // and a null event is simply skipped.
            if (GetPlayer.GetButtonDown(actionName))
            {
                handler?.Invoke();
            }
        }
    }
}
