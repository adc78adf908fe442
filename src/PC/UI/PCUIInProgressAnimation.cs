/*
 * Drives a looping progress indicator in one of two modes. In one mode a single image pulses
 * ping-pong to a highlight colour; in the other, the highlight passes from dot to dot along a row
 * and wraps. Animating and Paused gate the public calls, and the injected time manager's started
 * and stopped events resume and pause the animation. Every tween uses unscaled time, so pausing
 * comes from those events and not from the time scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
	public class PCUIInProgressAnimation : MonoBehaviour
	{
		[SerializeField]
		private bool SingleImageAnimation = true;

		[SerializeField]
		private List<Image> Dots = new List<Image>();

		[SerializeField]
		private float TransitionTime = 0.5f;

		private bool Stopped = true;

		private PCTimeManager TimeManager;

		[SerializeField]
		private Image SpriteToAnimate;

		[SerializeField]
		private Color BaseColor;

		[SerializeField]
		private Color HighlightColor;

		private bool Animating;

		private int CurrentIndex;

		private bool Paused;

		[Inject]
		private void InjectTimeManager(PCTimeManager timeManager)
		{
			TimeManager = timeManager;
			// Resets every dot to the base colour before subscribing to the time events.
			foreach (Image dot in Dots)
			{
				dot.color = BaseColor;
			}
			TimeManager.GetState().EventTimeStarted += UnPauseAnimation;
			TimeManager.GetState().EventTimeStopped += PauseAnimation;
		}

		public void StartAnimation()
		{
			// Ignored while already running or while time is stopped. A start during a pause is
			// not remembered, because UnPauseAnimation only restarts an animation that was
			// running.
			if (!Animating && !Paused)
			{
				Animate();
			}
		}

		private void Animate()
		{
			CurrentIndex = 0;
			if (SingleImageAnimation)
			{
				SpriteToAnimate.rectTransform.LeanColor(HighlightColor, TransitionTime).setIgnoreTimeScale(useUnScaledTime: true).setLoopPingPong();
			}
			else
			{
				// Dot mode needs a non-empty Dots list. When each highlight tween completes it
				// calls AnimateDot to move on.
				Dots[CurrentIndex].rectTransform.LeanColor(HighlightColor, TransitionTime).setIgnoreTimeScale(useUnScaledTime: true).setOnComplete(AnimateDot);
			}
			Animating = true;
		}

		private void AnimateDot()
		{
			if (!SingleImageAnimation)
			{
				// Wraps to the first dot after the last, so three dots cycle 0, 1, 2, 0.
				int nextIndex = ((Dots.Count <= CurrentIndex + 1) ? 0 : (CurrentIndex + 1));
				Dots[CurrentIndex].rectTransform.LeanColor(BaseColor, TransitionTime).setIgnoreTimeScale(useUnScaledTime: true);
				Dots[nextIndex].rectTransform.LeanColor(HighlightColor, TransitionTime).setIgnoreTimeScale(useUnScaledTime: true).setOnComplete(AnimateDot);
				CurrentIndex = nextIndex;
			}
		}

		public void StopAnimation()
		{
			if (Animating)
			{
				if (SingleImageAnimation)
				{
					LeanTween.cancel(SpriteToAnimate.gameObject);
					SpriteToAnimate.color = BaseColor;
				}
				else
				{
					foreach (Image dot in Dots)
					{
						LeanTween.cancel(dot.gameObject);
						dot.color = BaseColor;
					}
				}
				CurrentIndex = 0;
				Animating = false;
			}
		}

		public void PauseAnimation()
		{
			if (Animating)
			{
				if (SingleImageAnimation)
				{
					LeanTween.cancel(SpriteToAnimate.gameObject);
					SpriteToAnimate.color = BaseColor;
				}
				else
				{
					foreach (Image dot in Dots)
					{
						LeanTween.cancel(dot.gameObject);
						// In dot mode the pause leaves the dot at index 1 highlighted and sets
						// every other dot to base.
						if (Dots.IndexOf(dot) == 1)
						{
							dot.color = HighlightColor;
						}
						else
						{
							dot.color = BaseColor;
						}
					}
				}
				// Animating stays true, which is what lets UnPauseAnimation restart the animation.
				Paused = true;
			}
		}

		public void UnPauseAnimation()
		{
			Paused = false;
			if (Animating)
			{
				if (SingleImageAnimation)
				{
					LeanTween.cancel(SpriteToAnimate.gameObject);
					SpriteToAnimate.color = BaseColor;
				}
				else
				{
					foreach (Image dot in Dots)
					{
						LeanTween.cancel(dot.gameObject);
						dot.color = BaseColor;
					}
				}
				// After clearing all tweens and colours, restarts from the first dot through
				// Animate.
				Animate();
			}
		}
	}
}
