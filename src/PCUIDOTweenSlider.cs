/*
 * Each assignment to SliderValue stores the value and starts a tween that moves the attached
 * Slider's value from its current position to the new one over AnimationTime. This happens even
 * when the value is unchanged.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PCUIDOTweenSlider : PCUIDOTweenCustomBase
{
    #region PublicFields

        public float SliderValue {
            get => _SliderValue;
            set { 
                _SliderValue = value;
                Animate(); 
            } 
        }

    #endregion
        
    #region PrivateSerializedFields

        [SerializeField]
        private Slider SliderToAnimate;

    #endregion

    #region PrivateFields

        private float _SliderValue;
    
    #endregion

    #region PrivateMethods

        private void Animate() 
        {
            Tween tween = SliderToAnimate.DOValue(SliderValue, AnimationTime);
            StartAnimation(tween);
        }

    #endregion
}
