/*
 * Tweens the left offset of RectTransformToAnimate toward ValueToSet over AnimationTime while
 * keeping offsetMin.y. Each new value kills the running tween, and the next one starts from the
 * current offsetMin.x.
 */
using DG.Tweening;
using UnityEngine;

public class PCUIDOTweenSmoothAnchorTransition : PCUIDOTweenCustomBase
{
    #region PrivateSerializedFields
    
        [SerializeField]
        private RectTransform RectTransformToAnimate;
    
    #endregion

    #region PrivateFields

        private float _CurrentValue;
        private float _ValueToSet;
        private Tween ThisTween;

    #endregion
        
    #region PublicFields

        public float ValueToSet {
            get
            {
                return _ValueToSet;
            }
            set {
                // Assignment is ignored when the value equals the rect's current height; otherwise
                // the value is stored and a tween starts.
                if (RectTransformToAnimate.rect.height.Equals(value))
                {
                    return;
                }
                
                _ValueToSet = value;
                Animate();
            }
        }

    #endregion
    
    #region PrivateMethods

        private void Animate()
        {
            ThisTween?.Kill();
            
            ThisTween = DOTween.To(
                () => RectTransformToAnimate.offsetMin.x,
                x => { 
                    _CurrentValue = x;
                  RectTransformToAnimate.offsetMin = new Vector2(_CurrentValue,RectTransformToAnimate.offsetMin.y);}, 
                ValueToSet, AnimationTime);
            StartAnimation(ThisTween);
        }

    #endregion
}
