/*
 * Fills a Slider on the same object from empty over TimeToFinish seconds of unscaled time. It then
 * fires OnProgressionFinished once and can disable itself. Every enable restarts the progress.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PC.UI
{
	public class PCUISliderProgresser : MonoBehaviour
	{
		public UnityEvent OnProgressionFinished;

		public float TimeToFinish = 1f;
		public bool DisableOnFinish = true;
		
		private Slider MySlider;
		private float TimePassed = 0f;
		private bool Finished = false;
		/// <summary>
		/// For example, a TimeToFinish of 2 with 0.5 seconds passed gives 0.25; values above 1 are
		/// left to the slider's range.
		/// </summary>
		private float CurrentProgressValue => TimePassed / TimeToFinish;

		private void OnEnable()
		{
			TimePassed = 0;
			Finished = false;

			MySlider = GetComponent<Slider>();

			if (!MySlider)
				return;

			MySlider.value = 0f;
		}

		private void OnDisable()
		{
			TimePassed = TimeToFinish;
		}

		private void Update()
		{
			if (MySlider)
			{
				// Unscaled time keeps the fill running while timeScale is 0.
				TimePassed += Time.unscaledDeltaTime;

				MySlider.value = CurrentProgressValue;

				if (!Finished && TimePassed >= TimeToFinish)
				{
					Finished = true;
					OnProgressionFinished.Invoke();

					if (DisableOnFinish)
						gameObject.SetActive(false);
				}
			}
		}
	}
}
