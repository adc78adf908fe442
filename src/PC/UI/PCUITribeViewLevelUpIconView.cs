/*
 * Loops an arrow icon upward inside this view with LeanTween, ignoring time scale so it also runs
 * while the game is paused. Each cycle waits AnimationDelay, then drives the arrow along
 * ArrowAnimationCurve for AnimationDuration, and disabling the view stops it and resets the arrow.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUITribeViewLevelUpIconView : PCUIView
    {
	    [SerializeField] public float AnimationDuration = 1f;
	    [SerializeField] public float AnimationDelay = 1f;
	    [SerializeField] public Image ArrowIcon;
	    [SerializeField] public AnimationCurve ArrowAnimationCurve;

	    /// <summary>
	    /// Holds the id of whichever tween is running, the delay or the value tween; -1 means none,
	    /// which StartAnimation requires before it schedules anything.
	    /// </summary>
	    int AnimationLT_ID = -1;

	    public void Initialize()
		{
		}

		protected override void OnDisable()
		{
			StopAnimation();
			base.OnDisable();
		}

	    public void StartAnimation()
	    {
		    if (AnimationLT_ID < 0)
		    {
			    AnimationLT_ID = LeanTween.delayedCall(AnimationDelay, () =>
				    {
					    AnimationLT_ID = LeanTween.value(ArrowIcon.gameObject, UpdateArrowPosition, 0, 1, AnimationDuration).setIgnoreTimeScale(true)
						    .setOnComplete(RepeatAnimation).id;
				    }).setIgnoreTimeScale(true).id;
		    }
	    }

		/// <summary>
		/// Clearing the id first lets StartAnimation schedule a fresh delay, so every repeat pauses
		/// again before moving.
		/// </summary>
		void RepeatAnimation()
		{
			StopAnimation();
			StartAnimation();
		}

		void UpdateArrowPosition(float factor)
	    {
		    RectTransform viewRect = this.transform as RectTransform;
		    float viewHeight = Mathf.Max(viewRect.sizeDelta.y, viewRect.rect.height);
		    
		    // A curve output of 0.5 in a view 40 high puts the arrow at y 20.
		    ArrowIcon.rectTransform.anchoredPosition = new Vector2(0, ArrowAnimationCurve.Evaluate(factor) * viewHeight);
	    }

	    public void StopAnimation()
	    {
		    if (AnimationLT_ID >= 0)
		    {
				LeanTween.cancel(AnimationLT_ID);
			    AnimationLT_ID = -1;
			    ArrowIcon.rectTransform.anchoredPosition = Vector2.zero;;
		    }
	    }
    }
}
