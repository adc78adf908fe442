/*
 * Loops an image's fill from empty to full, advancing by the time manager's tick delta.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
	public class PCUIImageFillUpdater : MonoBehaviour
	{
		[SerializeField]
		[Range(0f, 100f)]
		public float BarSpeedMultiplier = 50f;

		public Image ImageToFill;

		private float _FillAmount;

		[Inject]
		private PCTimeManager TimeManager;

		private void Update()
		{
			_FillAmount += TimeManager.TickDeltaTime * BarSpeedMultiplier;
			// _FillAmount runs on a 0–100 scale wrapped by modulo, so 150 shows as a fill of 0.5.
			ImageToFill.fillAmount = (_FillAmount % 100f) * 0.01f;
		}

		private void OnDisable()
		{
			// Leaves the image fully filled while disabled.
			ImageToFill.fillAmount = 1f;
		}
	}
}
