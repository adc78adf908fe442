using PC.UI;
using PC.PCInput;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zenject;
using VM;

namespace PC.UI
{
	[RequireComponent(typeof(IFixedTooltip), typeof(Selectable))]
	[DisallowMultipleComponent] // only one component per UI element is valid...
	public class PCUISelectAndDeselectHandler : MonoBehaviour, ISelectHandler, IDeselectHandler
	{
		/// <summary>
		/// Tooltips are driven through the pointer interfaces with null event data, so the tooltip
		/// implementation has to accept a null argument.
		/// </summary>
		IPointerEnterHandler PointerEnterHandler; // Must not be used outside ISelectHandler and IDeselectHandler context - Calling FixedTooltipInvoker.OnPointerEnter directly would prevent proper activation/deactivation of tooltips with fixed tooltips even in joystick mode.
		IPointerExitHandler PointerExitHandler; // Must not be used outside ISelectHandler and IDeselectHandler context - Calling FixedTooltipInvoker.OnPointerExit directly would prevent proper activation/deactivation of tooltips with fixed tooltips even in joystick mode.

		[Inject]
		private IInputManager InputManager;

		private bool IsSelectionLocked = false;

		protected void Awake()
		{
			IFixedTooltip fixedTooltip = GetComponent<IFixedTooltip>();
			PointerEnterHandler = fixedTooltip as IPointerEnterHandler;
			PointerExitHandler = fixedTooltip as IPointerExitHandler;
			// Both interfaces are required; without them the component removes itself rather than
			// failing later on select.
			if (PointerEnterHandler == null || PointerExitHandler == null)
			{
				Debug.LogError("IFixedTooltip instance on GameObject " + name + " does not implement IPointerEnterHandler or IPointerExitHandler interface!");
				Destroy(this);
			}
		}

		public void OnSelect(BaseEventData eventData)
		{
			// Mouse input reaches the tooltip through real pointer events, so selection only opens
			// and closes it under gamepad control.
			if (InputManager.IsJoystick == false)
			{
				return;
			}
			// A new selection clears the lock left by entering a tooltip, so the next deselect
			// closes the tooltip again.
			IsSelectionLocked = false;
			PointerEnterHandler.OnPointerEnter(null);
		}

		public void OnDeselect(BaseEventData eventData)
		{
			if (InputManager.IsJoystick == false)
			{
				return;
			}
			if (IsSelectionLocked == false)
			{
				PointerExitHandler.OnPointerExit(null);
			}
		}

		/// <summary>
		/// Unlike OnDeselect this ignores the controller type, but it still leaves a tooltip that
		/// has been entered open.
		/// </summary>
		public void ForceCloseTooltip()
		{
			if (IsSelectionLocked == false)
			{
				PointerExitHandler.OnPointerExit(null);
			}
		}

		public void LockSelection()
		{
			IsSelectionLocked = true;
		}
	}
}
