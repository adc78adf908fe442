/*
 * Fades a CanvasGroup toward a minimal alpha and back, ping-ponging a set number of times, then
 * destroys its object.
 */
using UnityEngine;

namespace PC.UI
{
	public class PCUIDragTipAnimation : MonoBehaviour
	{
		[SerializeField]
		private int NumberOfLoops = 4;

		[SerializeField]
		private float MinimalAlpha = 0.3f;

		[SerializeField]
		private float TimeOfLoop = 0.8f;

		private void Awake()
		{
			// Needs a CanvasGroup on the same object. Because the tween uses unscaled time, it
			// keeps running even when Time.timeScale is zero.
			LeanTween.alphaCanvas(base.gameObject.GetComponent<CanvasGroup>(), MinimalAlpha, TimeOfLoop).setLoopPingPong(NumberOfLoops).setIgnoreTimeScale(useUnScaledTime: true)
				.setOnComplete(OnFinish);
		}

		private void OnFinish()
		{
			Object.Destroy(base.gameObject);
		}
	}
}
