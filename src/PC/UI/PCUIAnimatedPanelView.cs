/*
 * Adds DOTween-driven show and hide animations to a PCUIView panel. Show starts the show animation
 * only if the panel was not already shown. Hide marks the view hidden and releases its input
 * context at once, but deactivates the GameObject only when the animator reports that its hide
 * sequence has finished. HideContent(true) skips the animation and deactivates immediately. While
 * enabled with HideOnEscape set, a long press of UI cancel hides the panel unless an onboarding
 * window is active.
 */
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using PC.PCInput;
using DG.Tweening;

namespace PC.UI
{
	public class PCUIAnimatedPanelView : PCUIView
	{
		[Inject]
		private IInputManager InputManager;
		[Inject]
		private IUIController UIController;
		
		public UnityEvent EventBeginHideAnimation;
		public UnityEvent EventBeginShowAnimation;
		
		[SerializeField]
		private PCUIDOTweenAnimatedPanelViewBase PanelAnimator;
		
		public override void Show()
		{
			// Read before base.Show, so calling Show on a panel that is already shown does not
			// restart the animation; the show event still fires.
			bool wasActiveBeforeShow = IsShown;
			base.Show();
			
			if (!wasActiveBeforeShow)
			{
				PanelAnimator.BeginPanelShowAnimation();
			}
			
			EventBeginShowAnimation?.Invoke();
		}

		public virtual void HideContent(bool instant = false)
		{
			if (instant)
			{
				PreHideActions();
				ExecuteHide();
			}
			else
			{
				Hide();
			}
		}
		
		private void PreHideActions()
		{
			bool isAlreadyActive = gameObject.gameObject.activeSelf;
			// The IsShown guard makes the state change and the input-context release happen once,
			// but the hidden event fires on every call.
			if (IsShown)
			{
				IsShown = false;
				if (ActivatesInputContext && InputManager != null && InputManager.ContextStack.Exists(kvp => kvp.Value == gameObject))
				{
					InputManager.DisableInputContext(gameObject);
				}
			}
			
			InvokeEventViewHidden();
		}
		
		public override void Hide()
		{
			// Removing before adding keeps exactly one ExecuteHide listener when Hide is called
			// again before the sequence ends.
			PanelAnimator.EventHideSequenceFinished.RemoveListener(ExecuteHide);
			PanelAnimator.EventHideSequenceFinished.AddListener(ExecuteHide);
			
			PreHideActions();
			PanelAnimator.BeginPanelHideAnimation();
			
			EventBeginHideAnimation?.Invoke();
		}
		
		public void ExecuteHide()
		{
			// Unsubscribes itself so it runs once per Hide; HideContent(true) also calls it
			// directly without any listener being attached.
			PanelAnimator.EventHideSequenceFinished.RemoveListener(ExecuteHide);
			gameObject.TrySetActive(false);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			InputManager.EventUICancelLongPress -= OnCancelButton;
		}
			
		public override void OnEnable()
		{
			base.OnEnable();
			
			if (HideOnEscape)
			{
				InputManager.EventUICancelLongPress -= OnCancelButton;
				InputManager.EventUICancelLongPress += OnCancelButton;
			}
		}
		
		public virtual void Uninstall()
		{
			if (InputManager != null)
			{
				InputManager.EventUICancelLongPress -= OnCancelButton;
			}
			
			EventBeginHideAnimation = null;
			EventBeginShowAnimation = null;
			
			PanelAnimator = null;
			UIController = null;
		}
		
		private void OnCancelButton()
		{
			// Ignored while hidden or while onboarding is shown.
			if (!IsShown || UIController.OnboardingWindowActive()) return;
			
			Hide();
		}
	}
}
