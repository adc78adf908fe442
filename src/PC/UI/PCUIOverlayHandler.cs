/*
 * Manages a dimming overlay image whose opacity steps through AlphaLevels as activators stack up.
 * Each raise or lower moves one level and is repeated on PreviousHandler, so a chain of handlers
 * dims together. Above level zero the image blocks raycasts and any Button on the object is
 * interactable. Clicks go to the last activator that raised the level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PC.UI
{
	[RequireComponent(typeof(UnityEngine.UI.Image))]
	public class PCUIOverlayHandler : MonoBehaviour
	{
		[SerializeField]
		private List<float> AlphaLevels = new List<float>
		{
			0f,
			0.7f,
			0.8f
		};

		[SerializeField]
		private Image Overlay;

		[SerializeField]
		private PCUIOverlayHandler PreviousHandler;

		private int CurrentAlphaLevel;

		private PCUIOverlayActivator MyActivator;

		private void OnDisable()
		{
			SetOverlayAlpha(0f);
			Overlay.raycastTarget = false;
			if (PreviousHandler)
			{
				// Returns to the previous handler one level for each level this handler still
				// holds.
				for (int i = 0; i < CurrentAlphaLevel; i++)
				{
					PreviousHandler.DecreaseAlphaLevel();
				}
			}
		}

		public void IncreaseAlphaLevel(PCUIOverlayActivator activator = null)
		{
			Overlay.raycastTarget = true;
			Button button = GetComponent<Button>();
			if (button)
			{
				button.interactable = true;
			}
			// Caps at the last entry. With the default three levels only two raises count; later
			// raises change nothing except raycast and button state.
			if (CurrentAlphaLevel + 1 < AlphaLevels.Count)
			{
				if (activator != null)
				{
					// Chained calls from another handler pass no activator, so the stored
					// activator is kept.
					MyActivator = activator;
				}
				CurrentAlphaLevel++;
				SetOverlayAlpha(AlphaLevels[CurrentAlphaLevel]);
				if (PreviousHandler)
				{
					PreviousHandler.IncreaseAlphaLevel();
				}
			}
		}

		public void DecreaseAlphaLevel()
		{
			// The level never drops below zero, so extra decreases do nothing.
			if (CurrentAlphaLevel - 1 >= 0)
			{
				CurrentAlphaLevel--;
				SetOverlayAlpha(AlphaLevels[CurrentAlphaLevel]);
				if (CurrentAlphaLevel == 0)
				{
					Overlay.raycastTarget = false;
					Button button = GetComponent<Button>();
					if (button)
					{
						button.interactable = false;
					}
				}
				if (PreviousHandler)
				{
					PreviousHandler.DecreaseAlphaLevel();
				}
			}
		}

		private void SetOverlayAlpha(float alpha)
		{
			Color color = new Color(Overlay.color.r, Overlay.color.g, Overlay.color.b, alpha);
			Overlay.color = color;
		}

		public void OnOverlayClicked()
		{
			if (MyActivator != null)
			{
				MyActivator.OnTargetOverlayClicked();
			}
		}
	}
}
