using PC.PCInput;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
	// Using ScrollRect with joystick navigation should be done via this region, since it
	// (together with base PCUIRegion class) implements drag for dragging mode and other behaviours
	[RequireComponent(typeof(ScrollRect))]
	public class PCUIScrollRectRegion : PCUIRegion
	{
		[Header("ScrollRectRegion parameters:")]
		[SerializeField]
		private float PanningSpeed = 500f;
		[SerializeField]
		private bool IsInputContextActivator = true; // Use this flag, if this ScrollRect region could be nested in other media or graph node views. In these cases, the input context needs to be activated by the parent context maintainer (e.g. PCPinView or PCCordView).

		private ScrollRect ScrollRect;
		[Inject]
		private IInputManager InputManager;

		protected override void Awake()
		{
			base.Awake();
			ScrollRect = GetComponent<ScrollRect>();
		}

		protected override void Update()
		{
			base.Update();
			if (UIRegionNavigationController.CurrentRegion != this || InputManager.IsJoystick == false)
			{
				return;
			}

			// Panning with joystick when a ScrollRect is present: (this is preferred over having a second Selectable just for ScrollRect panning)
			Vector2 movementVector = -InputManager.MoveAxisRawVector;
			if (ScrollRect.vertical == false)
			{
				movementVector.y = 0;
			}
			if (ScrollRect.horizontal == false)
			{
				movementVector.x = 0;
			}
			ScrollRect.content.anchoredPosition += movementVector * Time.unscaledDeltaTime * PanningSpeed;
		}

		public override void OnRegionEntered()
		{
			// Nested instances leave the input context to their parent, so entering or exiting
			// must not toggle it here.
			if (IsInputContextActivator)
			{
				InputManager.SetUIMovementMode(true);
				InputManager.EnableInputContext(EInputContext.UIPanning, gameObject);
			}
		}

		public override void OnRegionExited()
		{
			if (IsInputContextActivator)
			{
				InputManager.SetUIMovementMode(false);
				InputManager.DisableInputContext(gameObject);
			}
		}
	}
}
