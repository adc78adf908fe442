/*
 * Raises its overlay by one alpha level while enabled and lowers it when disabled. It registers
 * itself with the overlay so that a click on the overlay hides the PCUIView on this object.
 */
using UnityEngine;

namespace PC.UI
{
	[RequireComponent(typeof(PCUIView))]
	public class PCUIOverlayActivator : MonoBehaviour
	{
		[SerializeField]
		private PCUIOverlayHandler Overlay;

		private PCUIOverlayActivator TargetOverlaysActivator;

		private void OnEnable()
		{
			if (Overlay)
			{
				Overlay.IncreaseAlphaLevel(this);
			}
		}

		private void OnDisable()
		{
			if (Overlay)
			{
				Overlay.DecreaseAlphaLevel();
			}
		}

		public void OnTargetOverlayClicked()
		{
			GetComponent<PCUIView>().Hide();
		}
	}
}
