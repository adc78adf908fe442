/*
 * Animates one floating value label. On spawn it is reset to its anchor, moved up for positive
 * values and down otherwise, and faded out over the same duration, then destroyed. LateUpdate
 * destroys the object when either tween reference is null, so an instance that never received
 * OnSpawn removes itself after its first frame.
 */
using PC.ViewModels;
using UnityEngine;

namespace PC.UI
{
	public class PCUIFloatingValue : MonoBehaviour
	{
		[SerializeField]
		private float FloatDuration;

		[SerializeField]
		private float FloatDistance;

		[SerializeField]
		private CanvasGroup CanvasGroup;

		[SerializeField]
		private PCFloatingValueViewModel ViewModel;

		private float Lifetime;

		private LTDescr ColorDescr;

		private LTDescr MovementDescr;

		private bool Completed;

		public void OnSpawn(PCFloatingValueModel model)
		{
			RectTransform rectTransform = base.gameObject.GetComponent<RectTransform>();
			Vector2 anchoredPosition = Vector2.zero;
			rectTransform.anchoredPosition = anchoredPosition;
			float x = anchoredPosition.x;
			float targetY = 0f;
			Vector2 startPosition = anchoredPosition;
			// A positive value starts FloatDistance below zero and rises to +FloatDistance: with a
			// distance of 50 it moves from y -50 to 50. Zero or a negative value starts at 0 and
			// drops to -FloatDistance.
			if (model.Value > 0)
			{
				startPosition = new Vector2(startPosition.x, startPosition.y - FloatDistance);
				rectTransform.anchoredPosition = startPosition;
				targetY = FloatDistance;
			}
			else
			{
				startPosition = new Vector2(startPosition.x, startPosition.y);
				rectTransform.anchoredPosition = startPosition;
				targetY = 0f - FloatDistance;
			}
			ViewModel.Set(model);
			MovementDescr = LeanTween.move(rectTransform, new Vector2(x, targetY), FloatDuration).setIgnoreTimeScale(useUnScaledTime: true).setOnComplete(FinishAnimation);
			// Both tweens call FinishAnimation, so whichever completes first destroys the object.
			ColorDescr = LeanTween.alphaCanvas(CanvasGroup, 0f, FloatDuration).setIgnoreTimeScale(useUnScaledTime: true).setOnComplete(FinishAnimation);
		}

		private void FinishAnimation()
		{
			Object.Destroy(base.gameObject);
		}

		public void LateUpdate()
		{
			if (MovementDescr == null || ColorDescr == null)
			{
				Object.Destroy(base.gameObject);
			}
		}
	}
}
