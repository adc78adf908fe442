/*
 * A single-value slider widget with an optional icon, a tintable fill and a toggleable bar. Each
 * setter forwards straight to a serialized UI part. SliderRectTransform exposes the slider's rect
 * so callers can position things against it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
	public class PCUIBasicSlider : MonoBehaviour
	{
		[SerializeField]
		private Slider Slider = default;
		[SerializeField]
		private RectTransform SliderRect = default;
		[SerializeField]
		private Image Icon = default;
		[SerializeField]
		private Image FillColor = default;
		[SerializeField]
		private Image Bar = default;

		public void SetSlider(int minValue, int maxValue)
		{
			Slider.minValue = minValue;
			Slider.maxValue = maxValue;
		}

		public void SetIcon(Sprite icon)
		{
			Icon.sprite = icon;
			// Assigning a null sprite also hides the icon's object, so clearing the icon never
			// leaves an empty image showing.
			Icon.gameObject.TrySetActive(icon != null);
        }

		public void SetSliderValue(int value)
		{
			Slider.value = value;
		}

		public void SetColor(Color value)
		{
			FillColor.color = value;
		}

		public void SetAlpha(float value)
		{
			FillColor.SetAlpha(value);
		}

		public void SetBarVisible(bool active)
		{
			Bar.gameObject.TrySetActive(active);
		}

        public RectTransform SliderRectTransform => SliderRect;
    }
}
