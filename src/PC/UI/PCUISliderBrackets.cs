/*
 * Draws horizontal bracket lines across a slider at the normalized heights given by a view model.
 * Bar instances are pooled and reused, with the scene's prefab object itself serving as the first
 * bar.
 */
using System.Collections.Generic;
using PC;
using UnityEngine;
using VM.MVVM;

namespace PC.UI
{
	public class PCUISliderBrackets : MonoBehaviour, IView<PCBracketsViewModel>
	{
		[SerializeField]
		private RectTransform BarPrefab = default;

		private List<RectTransform> Bars = new List<RectTransform>();

		public void Set(PCBracketsViewModel viewModel)
		{
            SetBrackets(viewModel.Brackets);
		}

		private void SetBrackets(float[] brackets)
		{
			var parent = gameObject.GetComponent<RectTransform>();

			// The prefab is placed in the scene and used as the first pooled bar, so it is never
			// cloned for bracket 0.
			if (!Bars.Contains(BarPrefab))
				Bars.Add(BarPrefab);

			if (brackets.Length == 0)
			{
				foreach (var existingBar in Bars)
					existingBar.gameObject.SetActive(false);
				return;
			}

			RectTransform bar = null;
			var barIndex = 0;
			for (int i = 0; i < brackets.Length; i++)
			{
				if (Bars.Count > barIndex)
				{
					bar = Bars[barIndex];
				}
				else
				{
					bar = Instantiate(BarPrefab, parent);
					Bars.Add(bar);
				}

				// Equal y anchors with x from 0 to 1 stretch the bar full width. For example, a
				// bracket of 0.25 draws the line at a quarter of the height.
				bar.anchorMin = new Vector2(0, brackets[i]);
				bar.anchorMax = new Vector2(1, brackets[i]);
				bar.anchoredPosition = new Vector2(0, 0);
				bar.gameObject.SetActive(true);
				
				barIndex++;
			}

			// Surplus bars are deactivated but kept in the pool for later calls.
			for (; barIndex < Bars.Count; barIndex++)
			{
				var oldBar = Bars[barIndex];
				if (oldBar.gameObject.activeSelf)
					oldBar.gameObject.SetActive(false);
			}
		}
	}
}
