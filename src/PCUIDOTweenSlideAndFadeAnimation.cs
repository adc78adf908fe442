/*
 * Moves ObjectToMove vertically in world space while fading two canvas groups. Slide in moves to
 * the anchor's y and fades both groups to 1. Slide out moves to the anchor's y minus MoveOffset,
 * fades them to 0, and deactivates GameObjectToDeactivate when the move completes. The delayed
 * variant delays the move and the fades by 3 seconds. Only the move tween is kept in Tween; the
 * fades are stopped by target only on slide in.
 */
using DG.Tweening;
using UnityEngine;
public class PCUIDOTweenSlideAndFadeAnimation : PCUIDOTweenCustomBase
{
    #region PrivateSerializedFields
    
        #pragma warning disable 0649
        [SerializeField]
        private float MoveOffset;
        
        [SerializeField]
        private RectTransform ObjectToMove;
        
        [SerializeField]
        private CanvasGroup CanvasGroupToFade;
        
        [SerializeField]
        private GameObject GameObjectToDeactivate;
        
        [SerializeField]
        private RectTransform AnchorPositionToMove;
        
        [SerializeField]
        private CanvasGroup AdditionalObjectToFade;
    #endregion
    #region PrivateFields

        private Tween Tween;
    
    #endregion

    #region PublicMethods
        
        public void SlideInAnimation()
        {   
            // Only y changes; x and z come from the object's current world position.
            Vector3 trans = ObjectToMove.transform.position;
            float x = trans.x;
            float z = trans.z;
            
            Tween?.Kill();
            // DOKill stops any tween targeting these groups, including fades left from a slide
            // out, which Tween does not hold.
            CanvasGroupToFade.DOKill();
            AdditionalObjectToFade.DOKill();
            AnimationStartDelay = 0;

            Tween = ObjectToMove.DOMove(new Vector3(x, AnchorPositionToMove.position.y, z),AnimationTime).
                SetUpdate(IgnoreTimeScale);
            CanvasGroupToFade.DOFade(1, AnimationTime).
                SetUpdate(IgnoreTimeScale);
            AdditionalObjectToFade.DOFade(1, AnimationTime).
                SetUpdate(IgnoreTimeScale);
            StartAnimation(Tween);
            
        } 
        
        public void SlideOutAnimation()
        {
            Vector3 trans = ObjectToMove.transform.position;
            float x = trans.x;
            float z = trans.z;
            
            Tween?.Kill();
            AnimationStartDelay = 0;
            
            // Example: anchor y 300 and MoveOffset 50 send the object to y 250. The deactivation
            // is attached only on this path, not the delayed one.
            Tween = ObjectToMove.DOMove(new Vector3(x, AnchorPositionToMove.position.y - MoveOffset, z), AnimationTime).SetUpdate(IgnoreTimeScale).OnComplete(() =>
            {
                GameObjectToDeactivate.SetActive(false);
            });

            
            CanvasGroupToFade.DOFade(0, AnimationTime).
                SetUpdate(IgnoreTimeScale);
            AdditionalObjectToFade.DOFade(0, AnimationTime).
                SetUpdate(IgnoreTimeScale);
            StartAnimationWithNoEvents(Tween);

        } 
        
        public void StartSlideOutWithDelay()
        {
            Vector3 trans = ObjectToMove.transform.position;
            float x = trans.x;
            float z = trans.z;
            
            Tween?.Kill();
            // Held at 3 only around the StartAnimationWithNoEvents call and reset to 0 afterward,
            // matching the fixed 3-second SetDelay on both fades.
            AnimationStartDelay = 3f;
            
            Tween = ObjectToMove.DOMove(new Vector3(x, AnchorPositionToMove.position.y - MoveOffset, z), AnimationTime).
                SetUpdate(IgnoreTimeScale);
            CanvasGroupToFade.DOFade(0, AnimationTime).SetDelay(3).
                SetUpdate(IgnoreTimeScale);
            AdditionalObjectToFade.DOFade(0, AnimationTime).
                SetDelay(3).
                SetUpdate(IgnoreTimeScale);
            StartAnimationWithNoEvents(Tween);
            AnimationStartDelay = 0;
            
        } 
        
    #endregion
    
}
