/*
 * A full-screen blocking overlay shown behind a modal PCUIView. Show records the view and hides
 * any different previous view. It also locks autosave updates, optionally leaves the blocking
 * graphic off, fades the HUD out and registers the overlay in the static ActiveOverlays list. Hide
 * undoes each of those steps. The static list is recreated at subsystem registration so every play
 * session starts empty. The overlay also drives a transition background through a shader _Revert
 * flag and switches it off when the window transition effect ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PC.PCInput;
using PC.SaveLoad;

namespace PC.UI
{
	public class PCUIBlockingOverlay : MonoBehaviour, IInputMainBlockingObject
	{
		[SerializeField] private Image BlockingGraphic; //Never use this image for anything else
		[SerializeField] private CanvasGroup HUDCanvas;
		[SerializeField] private PCSaveSlotsManager SaveSlotsManager;
		
		public PCUIView View;
		public RawImage TransitionBackground;
		
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void ResetStaticFieldsOnGameStart()
		{
			ActiveOverlays = new List<PCUIBlockingOverlay>();
		}

		public static bool IsSomeActive()
		{
			// Destroyed overlays compare equal to null under Unity's overloaded operator, so stale
			// entries are pruned before counting.
			ActiveOverlays.RemoveAll( o => o == null);
			return ActiveOverlays.Count > 0;
		}
		
		/// <summary>
		/// Shared by all overlays; Show adds each overlay at most once and Hide removes it.
		/// </summary>
		public static List<PCUIBlockingOverlay> ActiveOverlays = new List<PCUIBlockingOverlay>();

		/// <summary>
		/// Static, so the latest Show call on any overlay sets it for all of them.
		/// </summary>
		public static bool UnlockCameraWhenBlocked = false;

		public class BlockedObjectDefinition
		{
			public int Index;
			public Transform Transform;
			public Vector2 Scale;
			
			public BlockedObjectDefinition(int index, Transform transform, Vector2 scale)
			{
				Index = index;
				Transform = transform;
				Scale = scale;
			}
		}

		public event System.Action EventBlockingOverlayShown = null;
		public event System.Action EventBlockingOverlayHidden = null;

		public void Show(PCUIView view, bool unlockCameraWhenBlocked = false)
		{
			// Hidden only for an expanded window without its own transition animation, and only
			// while no transition toggle is active anywhere.
			if (view is PCUIViewExpanded expanded && !expanded.TransitionAnimationWindow && !PCUIController.Instance.AnyTransitionWindowToggleActive)
			{
				TransitionBackground.gameObject.TrySetActive(false);
			}
			
			// Re-showing the same view leaves it open; only a different previous view is closed.
			if (View && View != view)
			{
				ClosePreviousWindow(View as PCUIViewExpanded, view as PCUIViewExpanded);
			}

			SaveSlotsManager.IsAutoSaveUpdateLocked = true;
			UnlockCameraWhenBlocked = unlockCameraWhenBlocked;
			BlockingGraphic.enabled = !UnlockCameraWhenBlocked;
			
			gameObject.SetActive(true);
			View = view;
			
			if (!ActiveOverlays.Contains(this))
			{
				ActiveOverlays.Add(this);
			}

			if (HUDCanvas)
			{
				HUDCanvas.alpha = 0.0f;
			}

			EventBlockingOverlayShown?.Invoke();

			if(PCUIController.Instance != null)
				PCUIController.Instance.HideDefaultTooltip();
		}

		public void Hide()
		{
			if (View is PCUIViewExpanded expanded && !expanded.TransitionAnimationWindow)
			{
				TransitionBackground.gameObject.SetActive(false);
			}
			
			SaveSlotsManager.IsAutoSaveUpdateLocked = false;
			if (HUDCanvas)
			{
				HUDCanvas.alpha = 1.0f;
			}
			
			gameObject.SetActive(false);
			View = null;
			ActiveOverlays.Remove(this);

			EventBlockingOverlayHidden?.Invoke();
		}
		
		private void ClosePreviousWindow(PCUIViewExpanded oldWindow, PCUIViewExpanded newWindow)
		{
			// The old window plays its hide transition only if the new one has no transition of
			// its own, so two transition windows in a row skip that hide.
			if (oldWindow && oldWindow.TransitionAnimationWindow &&
			    (!newWindow || !newWindow.TransitionAnimationWindow))
			{
				oldWindow.ToggleHideTransition();
			}

			// View still refers to the old window here, because Show assigns the new one after
			// this call.
			View.Hide();
		}

		public void PrepareTransitionBackground(bool active)
		{
			// Showing is immediate. Hiding waits for the transition effect's end event, so the
			// background stays visible while the reverse effect plays.
			if (active)
			{
				TransitionBackground.gameObject.SetActive(true);
			}
			else
			{
				PCWindowTransitionEffect.Instance.TransitionEndEvent -= DisableTransitionBackground;
				PCWindowTransitionEffect.Instance.TransitionEndEvent += DisableTransitionBackground;
			}
			
			// 0 while entering, 1 while leaving.
			TransitionBackground.material.SetFloat("_Revert", active ? 0 : 1);
		}

		private void DisableTransitionBackground()
		{
			PCWindowTransitionEffect.Instance.TransitionEndEvent -= DisableTransitionBackground;
			TransitionBackground.gameObject.TrySetActive(false);
		}

		public bool IsTransitionBackgroundActive => TransitionBackground.gameObject.activeInHierarchy;

		private void OnDestroy()
		{
			EventBlockingOverlayShown = null;
			EventBlockingOverlayHidden = null;
		}
	}
}
