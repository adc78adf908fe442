/*
 * Wires a close button to a window view. The plain overload hides the view on click. The
 * PCUIViewExpanded overload toggles the view's hide transition before hiding it. OnDestroy removes
 * the same delegates from the button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI 
{
	/// <summary>
	/// Close button for views on screen,
	/// bind it to a window view with Initialize(PCUIView view) method
	/// </summary>
	public class PCUIGenericButtons : MonoBehaviour
	{
		[SerializeField] private PCUIBasicButton CloseButton;

		private PCUIView View;
		public void Initialize(PCUIView view)
		{
			CloseButton.Initialize(false);
			View = view;
			CloseButton.SimpleClickAction += View.Hide;
		}
		
		public void Initialize(PCUIViewExpanded view)
		{
			CloseButton.Initialize(false);
			View = view;
			// Added before Hide, so the multicast click runs the transition toggle first.
			CloseButton.SimpleClickAction += view.ToggleHideTransition;
			CloseButton.SimpleClickAction += View.Hide;
		}

		private void OnDestroy()
		{
			// Unity's null check skips removal if the view has already been destroyed.
			if (View)
			{
				CloseButton.SimpleClickAction -= View.Hide;
			}
			
			if (View is PCUIViewExpanded expanded)
			{
				CloseButton.SimpleClickAction -= expanded.ToggleHideTransition;
			}
		}			

		public void SetInteractable(bool interactable)
		{
			CloseButton.SetInteractable(interactable);
		}
	}
}
