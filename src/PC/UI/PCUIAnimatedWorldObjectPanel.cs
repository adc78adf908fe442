/*
 * Moves a screen-space panel to a world object's screen point and then keeps it there every frame.
 * SetTransformToFollow and ForceFollowThisTransform call Show, which tweens the container to the
 * target and then turns on Follow so Update repositions it; the second method also reshows the
 * current target. TryClearTransformToFollow marks the panel to hide and schedules
 * ClearTransformToFollow after a short unscaled delay, and a follow call in that window cancels
 * it. Positions are screen points divided by the root canvas scale and clamped inside the canvas.
 */
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIAnimatedWorldObjectPanel : MonoBehaviour
    {
        [Inject] private PCUICommonVisualDefinition VisualDefinition = default;
        
        [SerializeField] private PCUIView AnimatedView = default;
        [SerializeField] private RectTransform ContainerToAnimate = default;
        [SerializeField] private float ScreenOffset = default;
        [SerializeField] private float ExtraXOffset = default;

        private Transform TransformToFollow;
        private Vector2 HiddenPosition;
        private bool Follow;
        private bool MarkedToHide;
        private bool Showing;
        private Camera _camera;

        private bool CanvasFound;
        private Canvas ParentCanvas;
        
        /// <summary>
        /// Finds the root canvas on first read and caches the result, null included; the setter
        /// stores the field without marking it found.
        /// </summary>
        private Canvas Canvas
        {
            get
            {
                if (CanvasFound)
                    return ParentCanvas;
                
                ParentCanvas = FindParentCanvas(transform);
                CanvasFound = true;
                return ParentCanvas;
            }
            set
            {
                ParentCanvas = value;
            }
        }
        
        /// <summary>
        /// Walks from the given transform up through its parents and returns the first Canvas that
        /// is a root canvas, so nested canvases are passed over; null when none is found.
        /// </summary>
        Canvas FindParentCanvas(Transform targetTransform)
        {
            while (true)
            {
                var canvasComponent = targetTransform.GetComponent<Canvas>();
                if (canvasComponent && canvasComponent.isRootCanvas)
                {
                    return canvasComponent;
                }
                
                if (!targetTransform.parent)
                    return null;
                
                targetTransform = targetTransform.parent;
            }
        }

        private Camera Camera
        {
            get
            {
                // Re-queries Camera.main whenever the cached one is null or destroyed.
                if(_camera == null)
                    _camera = Camera.main;
                return _camera;
            }
        }
        
        [Inject]
        private void Initialize()
        {
            // These rect transforms are read by OffsetPosition, and Canvas must resolve here,
            // since without a root canvas above this object GetComponent is called on null. The
            // closing TryClearTransformToFollow schedules a hide, so the panel is moved off and
            // hidden shortly after start.
            AnimatedViewRectTransform = AnimatedView.GetComponent<RectTransform>();
            CanvasRectTransform = Canvas.GetComponent<RectTransform>();
            TryClearTransformToFollow();
        }

        /// <summary>
        /// Id of the pending delayed hide; -1 means none is scheduled.
        /// </summary>
        private int MarkID = -1;

        public void SetTransformToFollow(Transform transformToFollow)
        {
            if (MarkID != -1)
            {
                if (LeanTween.isTweening(MarkID))
                    LeanTween.cancel(MarkID);
                MarkID = -1;
            }
            
            // Following the current target again does nothing more; the pending hide was already
            // cancelled above.
            if (transformToFollow == null || TransformToFollow == transformToFollow)
            {
                return;
            }

            MarkedToHide = false;
            Show(transformToFollow);
            TransformToFollow = transformToFollow;
        }
        
        public void ForceFollowThisTransform(Transform transformToFollow)
        {
            if (MarkID != -1)
            {
                if (LeanTween.isTweening(MarkID))
                    LeanTween.cancel(MarkID);
                MarkID = -1;
            }
            
            if (transformToFollow == null)
            {
                return;
            }

            MarkedToHide = false;
            Show(transformToFollow);
            TransformToFollow = transformToFollow;
        }

        public void TryClearTransformToFollow()
        {
            MarkedToHide = true;
            // Close the panel withdelay, when we have two mouse exit/enter with such delay then someone has clicked on this panel
            // Because unity generates exit events on UI elements that are under real hover.
            // Which is stupid TBH. IMO At least that's a bug then.
            if (MarkID != -1)
            {
                // A pending call is left to run, so only one delayed hide exists at a time.
                if (LeanTween.isTweening(MarkID))
                    return;
                MarkID = -1;
            }
            // Scheduled in unscaled time so pausing the game does not hold the hide back.
            MarkID = LeanTween.delayedCall(0.1f, ClearTransformToFollow).setIgnoreTimeScale(true).id;
        }

        private void ClearTransformToFollow()
        {
            // An unmarked panel is still hidden when it is following and not mid show tween;
            // otherwise it stays.
            if (!MarkedToHide)
            {
                if (Follow)
                {
                    if (!Showing)
                    {
                        MarkedToHide = true;
                    }
                }
            }
            
            if(!MarkedToHide)
                return;
            
            Showing = false;
            Follow = false;
            MarkedToHide = false;
            TransformToFollow = null;
            Hide();
        }

        private void Show(Transform transformToFollow)
        {
            AnimatedView.Show();
            Showing = true;
            // Follow stays off while the tween runs so Update does not fight it, and
            // StartFollowing turns it on when the tween completes. The tween aims at the target's
            // screen point at start and does not track movement during it.
            Follow = false;
            ResetContainerPosition();
            LeanTween.cancel(ContainerToAnimate);
            LeanTween.move(
                    ContainerToAnimate, 
                    ResolutionRelativePosition(transformToFollow),
                    VisualDefinition.ShowHideAnimationSpeed)
                .setEaseLinear()
                .setIgnoreTimeScale(true)
                .setOnComplete(StartFollowing);
        }

        private void Hide()
        {
            // The hide target is in raw screen pixels, not divided by the canvas scale as follow
            // positions are; Screen.height/2 is integer division.
            var targetPosition = new Vector3(Screen.width, Screen.height/2);
            ResetContainerPosition();
            LeanTween.cancel(ContainerToAnimate);
            LeanTween.move(
                    ContainerToAnimate, 
                    targetPosition,
                    VisualDefinition.ShowHideAnimationSpeed)
                .setIgnoreTimeScale(true)
                .setOnComplete(FinishHiding);
        }

        private void StartFollowing()
        {
            Follow = true;
            Showing = false;
        }

        private void FinishHiding()
        {
            AnimatedView.Hide();
        }

        public void Update()
        {
            if (Follow)
                UpdatePosition();
        }

        private void UpdatePosition()
        {
            // A destroyed or cleared target stops following, and the panel stays where it was.
            if (TransformToFollow == null)
            {
                Follow = false;
                return;
            }
            ContainerToAnimate.anchoredPosition = ResolutionRelativePosition(TransformToFollow);
        }
        
        private Vector2 ResolutionRelativePosition(Transform transformToFollow)
        {
            var followPositionWorld = Camera.WorldToScreenPoint(transformToFollow.position);
            var canvasScale = Canvas.transform.localScale;
            OffsetPosition(followPositionWorld, canvasScale, out var followPosition);
            return new Vector2(followPosition.x, followPosition.y);
        }
        
        // https://answers.unity.com/questions/799616/unity-46-beta-19-how-to-convert-mouse-position-to.html
        // https://answers.unity.com/questions/1008280/how-to-keep-a-ui-window-within-screen-borders.html
        private RectTransform AnimatedViewRectTransform;
        private RectTransform CanvasRectTransform;
        
        private void OffsetPosition(Vector3 worldPosition, Vector3 localScale, out Vector2 offsetPosition)
        {
            var panelRect = AnimatedViewRectTransform.rect;
            var canvasRect = CanvasRectTransform.rect;
            var canvasHeight = canvasRect.height;
            var canvasWidth = canvasRect.width;
            
            // Dividing by the canvas scale turns screen pixels into canvas units, the units the
            // container is positioned in.
            var yPosition = worldPosition.y / localScale.y;
            var xPosition = worldPosition.x / localScale.x;
            var yTarget = 0f;
            var xTarget = 0f;
            
            // y
            if (yPosition + panelRect.height > canvasHeight - ScreenOffset)
            {
                yTarget = (canvasHeight - (panelRect.height + ScreenOffset));
            }
            else if (yPosition < 0)
            {
                yTarget = ScreenOffset;
            }
            else
            {
                yTarget = yPosition;
            }
            
            // x
            if (xPosition + panelRect.width > canvasWidth - ScreenOffset)
            {
                xTarget = (canvasWidth - (panelRect.width + ScreenOffset));
            }
            else if (xPosition < 0)
            {
                xTarget = ScreenOffset;
            }
            else
            {
                xTarget = xPosition;
            }
            // Added after clamping, so it can push the panel past the side margin.
            xTarget += ExtraXOffset;
            offsetPosition = new Vector2(xTarget, yTarget);
        }
        
        private void ResetContainerPosition()
        {
            // Sorry about that, but the current workaround for a weird bug. Setting anchors to 0
            // Will move smaller panels completely to the left down corner. Otherwise center anchors of small panels
            // Seems to be weird.
            ContainerToAnimate.pivot = new Vector2(0f, 0f);
            ContainerToAnimate.anchorMax = new Vector2(0f, 0f);
            ContainerToAnimate.anchorMin = new Vector2(0f, 0f);
        }
    }
}
