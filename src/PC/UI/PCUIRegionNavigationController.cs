using System;
using System.Collections.Generic;
using System.Linq;
using PC.PCInput;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Zenject.Internal;
using VM;
using UnityEngine.UI;

namespace PC.UI
{
	// This component controls PCUIRegions (views) navigation and therefore represents a single navigation context.
	// Joystick based UI navigation in Power Cords is made up of individual navigation regions.
	// Each region is a group of child selectables (UI elements). in Power Cords, these regions are also the main views of the game.
	// A region can have a parent, but multiple child views (therefore the navigation is like a tree, upside down in this case - from bottom-up).
	// When a child region is opened, the parent remains in the navigation stack.
	// When a child region is exited (and it had no further child to go to from this parent), the last region from the navigation stack is opened.
	// UI elements have changeable selection behaviours - this is taken advantage of by navigation regions.
	// A child region with less items could be an island in the navigation unless manual navigation is specified in PCUISelectableManualNavigation.
	// ExitRegion-s also has to be specified manually, since the only default exit option is back
	// (which may not be the most appropriate exit method when you exit the parent of the current child region).
	// Regions have multiple NavigationModes that specify different behaviours (like limiting the selection to its immediate childen, or feeding back to the previous views).
	// NOTE: In order to remove a UI element from focus, the preferred method is to use "ResetNavigation" method, rather than setting the following to null:
	//			EventSystem.current.SetSelectedGameObject(null);
	// ResetNavigation resets the navigation AND sets selected gameobject to null safely (without registering it to the stack).
	public class PCUIRegionNavigationController : MonoBehaviour
	{
		[SerializeField]
		private bool ShowDebugInfo;

		/// <summary>
		/// Remembers the tooltip setting from the moment gamepad control was left, so switching
		/// back to the gamepad can restore it after mouse mode forced tooltips on.
		/// </summary>
		private bool WereTooltipsEnabled = true;

		/// <summary>
		/// Holds the controller type seen at the last switch, so AdaptToNewController acts only on
		/// real transitions and deep cancel only runs when gamepad control was already in use.
		/// </summary>
		private bool InputManagerWasJoystick;

		[Inject]
		private IInputManager InputManager;
		[InjectOptional(Id = "CoreEventViewWithWorldSpaceUIActivated")]
		private VMEventVoid CoreEventViewWithWorldSpaceUIActivated;
		[InjectOptional]
		private PCUICursorSimulator CursorSimulator;
		[Inject]
		private PCCoroutineManager CoroutineManager;

		/// <summary>
		/// The first node is the most recent entry. Each tuple stores the region that was left and
		/// the element selected in it, so going back restores both.
		/// </summary>
		private LinkedList<(PCUIRegion region, Selectable selectable)> NavigationStack = new LinkedList<(PCUIRegion, Selectable)>();
		[HideInInspector]
		public bool IsNonHideableViewVisible;

		[SerializeField]
		private bool AllowTopRegionExitOnInput = true;
		[SerializeField]
		private VMEventVoid EventTechTreeViewRefreshed;

		public bool IsJoystick => InputManager.IsJoystick;
		public event Action<bool> EventActiveControllerChangedToJoystick;
		public PCUIRegion CurrentRegion { get; private set; }

		// PUBLIC METHODS:
		private void Awake()
		{
			InputManager.EventUIDeepCancel += OnEventUIDeepCancel;
			InputManager.EventEnterTooltipRegion += EnterTooltipRegion;
			InputManager.EventToggleGamepadDebugInfo += OnToggleGamepadDebugInfo;
			InputManager.EventUICancelLongPress += OnUICancelLongPress;
			InputManager.CloseAllTooltipsDoublePressDown += OnCloseAllTooltipsDoublePressDown;
			InputManager.ToggleTooltipsLongPress += OnToggleTooltips;
			InputManager.EventActiveControllerChangedToJoystick += OnActiveControllerChanged;
			InputManager.EventActiveControllerChangedToJoystick += AdaptToNewController;

			if (CoreEventViewWithWorldSpaceUIActivated)
			{
				CoreEventViewWithWorldSpaceUIActivated.Event += OnViewWithWorldSpaceUIActivated;
			}

			// THIS IS VERY QUICK, BUT DIRTY FIX... but it will probably have to do for now...
			EventTechTreeViewRefreshed.Event += OnUICancelButtonDown;
		}

		private void OnDisable()
		{
			InputManager.EventUIDeepCancel -= OnEventUIDeepCancel;
			InputManager.EventEnterTooltipRegion -= EnterTooltipRegion;
			InputManager.EventToggleGamepadDebugInfo -= OnToggleGamepadDebugInfo;
			InputManager.EventUICancelLongPress -= OnUICancelLongPress;
			InputManager.CloseAllTooltipsDoublePressDown -= OnCloseAllTooltipsDoublePressDown;
			InputManager.ToggleTooltipsLongPress -= OnToggleTooltips;
			InputManager.EventActiveControllerChangedToJoystick -= OnActiveControllerChanged;
			InputManager.EventActiveControllerChangedToJoystick -= AdaptToNewController;

			if (CoreEventViewWithWorldSpaceUIActivated)
			{
				CoreEventViewWithWorldSpaceUIActivated.Event -= OnViewWithWorldSpaceUIActivated;
			}

			// THIS IS VERY QUICK, BUT DIRTY FIX... but it will probably have to do for now...
			EventTechTreeViewRefreshed.Event -= OnUICancelButtonDown;
		}

		private void OnToggleGamepadDebugInfo(bool newValue)
		{
			ShowDebugInfo = newValue;
		}

		private void Update()
		{
			SelectSelectableIfNothingIsSelected();

			SetSelectedToNullIfJoystickIsNotUsed();
		}

		/// <summary>
		/// With a gamepad, newSelectable falls back to the region's first ready child. If that is
		/// also null, the method returns before any stack or mode change, so CurrentRegion stays
		/// the same.
		/// </summary>
		public void EnterRegion(PCUIRegion regionToEnter, Selectable newSelectable,
			ERegionNavigationType navigationType, Selectable lastSelectable = null)
		{
			if (IsJoystick)
			{
				if (newSelectable == null)
				{
					regionToEnter.InitializeChildrenReadiness();
					newSelectable = regionToEnter.GetFirstReadyChild();
				}
				if (newSelectable == null)
				{
					Debug.LogWarning("newSelectable is null when trying to enter region " + regionToEnter.name + ".");
					return;
				}
				if (lastSelectable == null)
				{
					// Capture the previous selection before the selection is moved below,
					// otherwise the stack would record the new element as the one to return to.
					lastSelectable = GetCurrentSelectedSelectable();
				}
				EventSystem.current.SetSelectedGameObject(newSelectable.gameObject);
			}

			PCUIRegion lastRegion = CurrentRegion;
			switch (navigationType)
			{
				case ERegionNavigationType.WithinTheSameView:
				case ERegionNavigationType.BackToPreviousView:
					// Only a top-level region with an empty stack counts as plain menu mode;
					// anything deeper keeps UIRegion mode so deep cancel keeps walking back.
					if (regionToEnter.IsTopLevelRegion() && NavigationStack.Count == 0)
					{
						InputManager.InputMode = EInputMode.Menu;
					}
					else
					{
						InputManager.InputMode = EInputMode.UIRegion;
					}
					break;
				case ERegionNavigationType.FirstViewOpened:
				case ERegionNavigationType.MoveToNextView:
					// Regions that ignore the stack, or a first entry with no previous region,
					// push nothing. Tooltip regions are excluded so they can always be backed out
					// of.
					if ((lastRegion == null || lastRegion.IgnoreNavigationStack || regionToEnter.IgnoreNavigationStack) && !regionToEnter.IsThisTooltipRegion)
					{
						InputManager.InputMode = EInputMode.Menu;
					}
					else if (lastRegion != regionToEnter)
					{
						if (lastSelectable == null)
						{
							lastSelectable = GetCurrentSelectedSelectable();
						}
						// Older entries for the region being entered are removed before pushing,
						// so a region appears at most once and going back cannot loop into it
						// again.
						List<(PCUIRegion region, Selectable selectable)> sameTupleList = new List<(PCUIRegion region, Selectable selectable)>();
						foreach (var tuple in NavigationStack)
						{
							if (tuple.region == regionToEnter)
							{
								sameTupleList.Add(tuple);
							}
						}
						if (!sameTupleList.IsNullOrEmpty())
						{
							foreach (var tuple in sameTupleList)
							{
								if (NavigationStack.Contains(tuple))
								{
									NavigationStack.Remove(tuple);
								}
							}
						}
						NavigationStack.AddFirst((lastRegion, lastSelectable));
						InputManager.InputMode = EInputMode.UIRegion;
					}
					break;
				default:
					break;
			}

			// The previous region is exited before the new one is entered, so per-region input
			// contexts are switched off before the new ones are switched on.
			if (lastRegion != null)
			{
				lastRegion.OnRegionExited();
			}
			CurrentRegion = regionToEnter;
			regionToEnter.SetNavigationForReadyChildren();
			regionToEnter.OnRegionEntered();

			// The alternative tooltip key stays subscribed only while a tooltip region is current.
			if (!CurrentRegion.IsThisTooltipRegion)
			{
				InputManager.EventEnterTooltipRegionAlternative -= EnterTooltipRegion;
			}
		}

		/// <summary>
		/// Pops back to the previous region if the stack has one; otherwise navigation is reset
		/// completely.
		/// </summary>
		public void TopLevelRegionExit()
		{
			if (CursorSimulator != null)
			{
				CursorSimulator.DeactivateCenteredCursor(CurrentRegion.gameObject);
			}

			if (TryEnterLastStackElement())
			{
				return;
			}

			ResetNavigation();
		}


		// PRIVATE METHODS:
		private void EnterTooltipRegion()
		{
			// first, check which UI Elements has a fixed tooltip
			PCUISelectAndDeselectHandler selectedTooltipInvoker = GetCurrentSelectedFixedTooltipInvoker();
			if (selectedTooltipInvoker == null)
			{
				return;
			}

			// then, check, if there are any currently visible NestableTooltipViews, that were invoked by UI Element currently holding a fixed tooltip

			// get all visible NestableTooltips
			List<PCUIRegion> visibleTooltips = FindObjectsOfType<VMNestableTooltipView>().Select(tooltip => tooltip.GetComponent<PCUIRegion>()).Where(region => NavigationStack.All(tuple => tuple.region != region) && CurrentRegion != region).ToList();

			if (visibleTooltips.Count == 0)
			{
				Debug.LogWarning(string.Format("No new tooltip is visible. Current selected tooltip invoker: {0}", selectedTooltipInvoker));
				return;
			}
			if (visibleTooltips.Count > 1)
			{
				Debug.LogWarning(string.Format("There are {0} new tooltips visible. Current selected tooltip invoker: {1}", visibleTooltips.Count, selectedTooltipInvoker));
				return;
			}

			// get the tooltip that is visible for the first time
			Selectable tooltipSelectable = visibleTooltips[0].GetFirstReadyChild();
			if (tooltipSelectable == null)
			{
				visibleTooltips[0].InitializeChildrenReadiness();
				tooltipSelectable = visibleTooltips[0].GetFirstReadyChild();
			}

			if (tooltipSelectable != null)
			{
				// Locking keeps the invoker's tooltip open when selection moves into the tooltip
				// and the invoker gets a deselect event.
				selectedTooltipInvoker.LockSelection();
				visibleTooltips[0].EnterNestableTooltipRegion();
				// Removing before adding keeps a single subscription however many times tooltips
				// are entered.
				InputManager.EventEnterTooltipRegionAlternative -= EnterTooltipRegion;
				InputManager.EventEnterTooltipRegionAlternative += EnterTooltipRegion;
			}
		}

		private void SelectSelectableIfNothingIsSelected()
		{
			// Reselects the region's first ready child when nothing active is selected, unless the
			// simulated cursor is driving input.
			if (IsJoystick
				&& CurrentRegion != null
				&& !(EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.activeInHierarchy || CursorSimulator && CursorSimulator.IsCursorModeActive))
			{
				Selectable firstChild = CurrentRegion.GetFirstReadyChild();
				if (firstChild == null)
				{
					Debug.LogWarning("There is no selectable to select in " + CurrentRegion.name + " region!");
					return;
				}

				EventSystem.current.SetSelectedGameObject(firstChild.gameObject);
			}
		}

		private void OnViewWithWorldSpaceUIActivated()
		{
			if (!IsJoystick)
			{
				return;
			}

			ResetNavigation();

			if (CursorSimulator == null || ZenUtilInternal.IsNull(CursorSimulator))
			{
				Debug.LogError("Unexpected error - CursorSimulator is null!");
			}
		}

		private void AdaptToNewController(bool IsJoystick)
		{
			// Set tooltips enabled property
			if (InputManagerWasJoystick && !IsJoystick)
			{
				EventActiveControllerChangedToJoystick?.Invoke(false);
				if (CurrentRegion != null && CurrentRegion.DoNotEnterOnInitialize)
				{
					if (InputManager.InputMode == EInputMode.Menu)
					{
						OnUICancelButtonDown();
					}
					else if (InputManager.InputMode == EInputMode.UIRegion)
					{
						OnEventUIDeepCancel();
					}
				}

				WereTooltipsEnabled = VMFixedTooltip.TooltipsEnabled;
				VMFixedTooltip.TooltipsEnabled = true;
			}
			else if (!InputManagerWasJoystick && IsJoystick)
			{
				EventActiveControllerChangedToJoystick?.Invoke(true);
				if (CurrentRegion != null)
				{
					CurrentRegion.EnterRegionInTheSameView();
				}

				VMFixedTooltip.TooltipsEnabled = WereTooltipsEnabled;
			}

			SetSelectedToNullIfJoystickIsNotUsed();

			// Updated last so the checks above compare against the previous controller.
			InputManagerWasJoystick = IsJoystick;
		}

		private void SetSelectedToNullIfJoystickIsNotUsed()
		{
			// This hack is used, so that the PCUISelectableViewConnector view does not keep updating its own connection to the current UI Element!
			GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;

			// Input fields and the escape menu keep their selection with the mouse, otherwise
			// typing or menu focus would be lost.
			if (!IsJoystick
				&& currentSelectedGameObject != null
				&& !(GetCurrentSelectedSelectable() is InputField)
				&& !(GetCurrentSelectedSelectable() is TMPro.TMP_InputField)
				&& InputManager.IsSecondaryContextActive(EInputContext.UIInputField) == false
				&& InputManager.IsSecondaryContextActive(EInputContext.UIEscapeMenu) == false)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
		}

		private void OnEventUIDeepCancel()
		{
			// Entering UIRegionController upon activation here is ok, since the region is entered when that happens regardless of joystick based navigation
			if (CurrentRegion == null || !InputManagerWasJoystick)
			{
				return;
			}

			if (CurrentRegion.IsTopLevelRegion())
			{
				// Views that cannot be hidden at any time are left open on deep cancel, unless the
				// current region is a tooltip.
				if (CurrentRegion.ViewCanNotBeHiddenAnytime == false || CurrentRegion.IsThisTooltipRegion)
				{
					if (CurrentRegion.RegionIsClosedByDeactivatingParent)
					{
						CurrentRegion.transform.parent.gameObject.SetActive(false);
						return;
					}
					if (CurrentRegion.IsSecondTopLevelRegionInView || CurrentRegion.IsThisTooltipRegion)
					{
						if (TryEnterLastStackElement())
						{
							return;
						}
					}
					CurrentRegion.HideView();
				}
			}
			else
			{
				if (CurrentRegion.EnterEvenIfNotTopRegion)
				{
					CurrentRegion.HideView();
				}
				CurrentRegion.EnterParentRegion();
			}
		}

		private void OnUICancelButtonDown()
		{
			if (CurrentRegion == null || CurrentRegion.ViewCanNotBeHiddenAnytime)
			{
				return;
			}
			TopLevelRegionExit();
		}

		private void OnUICancelLongPress()
		{
			if (!AllowTopRegionExitOnInput)
			{
				return;
			}

			if (CurrentRegion == null || CurrentRegion.ViewCanNotBeHiddenAnytime)
			{
				return;
			}

			if (InputManager.InputMode == EInputMode.Menu)
			{
				OnUICancelButtonDown();
			}
			else if (InputManager.InputMode == EInputMode.UIRegion)
			{
				// Cancels one level at a time until a top-level region is reached, then exits
				// that, or until a deep cancel keeps the region, as it does without a joystick.
				while (InputManager.InputMode == EInputMode.UIRegion && CurrentRegion.IsTopLevelRegion() == false)
				{
					var region = CurrentRegion;
					OnEventUIDeepCancel();
					if (CurrentRegion == region)
					{
						break;
					}
				}
				OnUICancelButtonDown();
			}
		}

		private void OnCloseAllTooltipsDoublePressDown()
		{
			CloseAllTooltips();
		}

		private void OnToggleTooltips()
		{
			if (VMFixedTooltip.TooltipsEnabled)
			{
				OnCloseAllTooltipsDoublePressDown();
			}

			VMFixedTooltip.TooltipsEnabled = !VMFixedTooltip.TooltipsEnabled;
			// The following is ugly, but without it, the tooltip target could stop responding to input after toggling tooltips multiple times.
			GameObject associatedTooltipTarget = EventSystem.current.currentSelectedGameObject;
			// Clearing and then reselecting the same object sends fresh deselect and select
			// events, so the target's tooltip state is rebuilt.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(associatedTooltipTarget);
		}

		private void OnActiveControllerChanged(bool changedToJoystick)
		{
			PCUISelectAndDeselectHandler fixedTooltipInvoker = GetCurrentSelectedFixedTooltipInvoker();
			if (fixedTooltipInvoker)
			{
				fixedTooltipInvoker.ForceCloseTooltip();
			}
		}

		private void CloseAllTooltips()
		{
			if (CurrentRegion == null || !CurrentRegion.IsThisTooltipRegion)
			{
				return;
			}

			// Keeps cancelling while tooltip regions are current, as long as each deep cancel
			// leaves one.
			while (CurrentRegion != null && CurrentRegion.IsThisTooltipRegion && InputManager.InputMode == EInputMode.UIRegion)
			{
				var tooltipRegion = CurrentRegion;
				OnEventUIDeepCancel();
				if (CurrentRegion == tooltipRegion)
				{
					break;
				}
			}
		}

		private bool TryEnterLastStackElement()
		{
			if (NavigationStack.Count > 0)
			{
				// The first node is the latest push, so this pops the most recent entry.
				var lastStackElement = NavigationStack.First.Value;
				NavigationStack.Remove(lastStackElement);
				EnterRegion(lastStackElement.region, lastStackElement.selectable, ERegionNavigationType.BackToPreviousView);
				return true;
			}

			return false;
		}

		private Selectable GetCurrentSelectedSelectable()
		{
			if (EventSystem.current.currentSelectedGameObject != null)
			{
				return EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
			}
			else
			{
				return null;
			}
		}

		private PCUISelectAndDeselectHandler GetCurrentSelectedFixedTooltipInvoker()
		{
			if (EventSystem.current.currentSelectedGameObject != null)
			{
				return EventSystem.current.currentSelectedGameObject.GetComponent<PCUISelectAndDeselectHandler>();
			}
			return null;
		}

		public void ResetNavigation()
		{
			// While a non-hideable view is visible, navigation is kept as it is and the stack is
			// not cleared.
			if (IsNonHideableViewVisible)
			{
				return;
			}

			NavigationStack.Clear();
			InputManager.InputMode = EInputMode.None;
			InputManager.SetUIMovementMode(false);
			InputManager.ResetInputContext();

			if (CurrentRegion != null)
			{
				CurrentRegion.OnRegionExited();
				CurrentRegion = null;
			}

			// SetSelectedGameObject is skipped while the EventSystem is already selecting, to
			// avoid a nested selection call.
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null && !EventSystem.current.alreadySelecting)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
		}


		private void OnGUI()
		{
			if (ShowDebugInfo == false)
			{
				return;
			}

			string currentSelectedChildName = "null!";
			string currentRegionName = "null!";

			Selectable currentSelectedSelectable = GetCurrentSelectedSelectable();
			if (currentSelectedSelectable != null)
			{
				currentSelectedChildName = currentSelectedSelectable.name;
			}
			if (CurrentRegion != null)
			{
				currentRegionName = CurrentRegion.name;
			}

			GUILayout.Label("");
			GUILayout.Label("");
			GUILayout.Label("");
			GUILayout.Label("current region: " + currentRegionName);
			GUILayout.Label("current selected: " + currentSelectedChildName);
			GUILayout.Label(string.Format("current input mode: {0}", InputManager.InputMode));
			GUILayout.Label(string.Format("IsJoystick: {0}", IsJoystick));
			GUILayout.Label(string.Format("is in UI movement mode: {0}", InputManager.IsInUIMovementMode));
			GUILayout.Label(string.Format("IsSimulatedCursorOverUIElement: {0}", InputManager.IsSimulatedCursorOverUIElement));
			GUILayout.Label(string.Format("IsNonHideableViewVisible: {0}", IsNonHideableViewVisible));
			GUILayout.Label(string.Format("JoystickIsPreparedToBuild: {0}", InputManager.JoystickIsPreparedToBuild));

			GUILayout.Label("--- navigation stack:");
			foreach (var tuple in NavigationStack)
			{
				string regionName = "null!";
				string selectableName = "null!";
				if (tuple.region != null)
				{
					regionName = tuple.region.name;
				}
				if (tuple.selectable != null)
				{
					selectableName = tuple.selectable.name;
				}
				GUILayout.Label(regionName + ", " + selectableName);
			}

			GUILayout.Label("");
			GUILayout.Label("");
			GUILayout.Label("");
			GUILayout.Label(string.Format("current context: {0}", InputManager.CurrentContext));
			GUILayout.Label(string.Format("--- input context maps:"));
			var controllerMaps = InputManager.GetPlayer.controllers.maps.GetAllMaps().ToList();
			Array ALLContexts = Enum.GetValues(typeof(EInputContext));
			// Assumes the player's maps are in the same order as EInputContext, with one more map
			// after them shown as Development.
			for (int i = 0; i < ALLContexts.Length; ++i)
			{
				GUILayout.Label($"{ALLContexts.GetValue(i)}: {controllerMaps[i].enabled}");
			}
			GUILayout.Label($"Development: {controllerMaps[ALLContexts.Length].enabled}");
			
			GUILayout.Label("--- context stack:");
			foreach (var tuple in InputManager.ContextStack)
			{
				GUILayout.Label(string.Format("{0}, {1}", tuple.Key, tuple.Value.name));
			}

			if (GUILayout.Button("Reset navigaion"))
			{
				ResetNavigation();
			}
		}

	}
}
