/*
 * Scales a RectTransform with DOTween: toward FinishScale on hover enter, toward StartingScale on
 * hover exit, or to any value given through ScaleValue. A single Tween field is killed before each
 * new scale tween starts, so only one of them runs at a time.
 */
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI {
	public class PCUIDOTweenSmoothScaler : PCUIDOTweenCustomBase {
		[SerializeField] private RectTransform ObjectToScale;
		[SerializeField] private float StartingScale = 0.1f;
		[SerializeField] private float FinishScale = 1f;
		[SerializeField] private Toggle ToggleForConditionalScale;
		public bool _EnableHoverConditional = true;
		
		public bool EnableHoverConditional {
			get { return _EnableHoverConditional; }
			set {
				_EnableHoverConditional = value;
				// Turning the flag off also shrinks the object back to StartingScale.
				if (!_EnableHoverConditional) {
					OnHoverExitScale();
				}
			}
		}
		
		private Tween Tween;

		public void OnHoverEnterScale() {
			Tween?.Kill();
			Tween = ObjectToScale.DOScale(FinishScale, AnimationTime);
			StartAnimation(Tween);
		}

		public void OnHoverExitScale() {
			Tween?.Kill();
			Tween = ObjectToScale.DOScale(StartingScale, AnimationTime);
			StartAnimation(Tween);
		}

		public void OnHoverEnterScaleConditional() {
			// This acts only when a toggle is assigned and switched off. It then also needs either
			// the hover flag or the toggle being interactable.
			if (ToggleForConditionalScale && ToggleForConditionalScale.isOn == false) {
				if (EnableHoverConditional || ToggleForConditionalScale.interactable) {
					OnHoverEnterScale();
				}
			}
		}

		public void OnHoverExitScaleConditional() {
			if (ToggleForConditionalScale && ToggleForConditionalScale.isOn == false) {
				if (EnableHoverConditional || ToggleForConditionalScale.interactable) {
					OnHoverExitScale();
				}
			}
		}
		
		public void KillAnimationAndResetScale() {
			Tween?.Kill();
			// The tween is killed first so that it cannot overwrite the scale that is snapped here
			// without animation.
			ObjectToScale.localScale = new Vector3(StartingScale, StartingScale, StartingScale);
		}
		
		float _ScaleValue;

		public float ScaleValue {
			get { return _ScaleValue;}
			set {
				// The comparison is exact. Assigning the current value does not restart the tween,
				// and the value starts at 0.
				if (_ScaleValue.Equals(value)) {
					return;
				}
				_ScaleValue = value;
				Animate();
			}
		}

		private void Animate() {
			Tween?.Kill();
			Tween = ObjectToScale.DOScale(ScaleValue, AnimationTime);
			StartAnimation(Tween);
		}
		
		public void ToggleHover(bool active) {
			if(active) OnHoverEnterScale();
			else       OnHoverExitScale();
		}
	}
}
