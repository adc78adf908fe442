namespace PC.UI
{
    using DG.Tweening;
    using DG.Tweening.Core;
    using DG.Tweening.Plugins.Options;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Script that controlspanel-transforms for creating a parallax effect.
    /// </summary>
    public class PCUIParallax : MonoBehaviour
    {
        /// <summary>
        /// List of the objects that should move with cursor.
        /// </summary>
        [Tooltip("Objects that should move with cursor." +
            " The offset that is being added to the position is defined in ParallaxMaxValues." +
            " Make sure that this list objects count match the ParallaxMaxValues list count.")]
        [SerializeField]
        private List<RectTransform> ParallaxObjects = new List<RectTransform>();

        /// <summary>
        /// The list of max position values the parallax object should reach when cursor cursor is at max position.
        /// </summary>
        [Tooltip("Position values that the parallax object should reach when mouse cursor is at max position (left, right, up, down)." +
            " Make sure that this list objects count match the ParallaxObjects list count.")]
        [SerializeField]
        private List<Vector2> ParallaxMaxValues = new List<Vector2>();

        /// <summary>
        /// Support field to avoid constant Screen.width/height checks.
        /// </summary>
        private Vector2 ScreenResolution = new Vector2(Screen.width, Screen.height);

        /// <summary>
        /// Value that will help us subtract a half of current screen resoluton.
        /// </summary>
        private readonly Vector2 SubtractValue = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// A flag that indicates wether we need to use systemic animation based on timed needle movement, or use mouse cursor.
        /// </summary>
        [SerializeField]
        private bool UseAutoParallaxMovement;

        /// <summary>
        /// The animation curve between points if we use systemic animation.
        /// </summary>
        [SerializeField]
        private Ease AnimationCurve;

        /// <summary>
        /// Time of animation from point to point.
        /// </summary>
        [SerializeField]
        private float AnimationTimeFromPointToPoint = 2f;

        /// <summary>
        /// The starting positions of the objects we want to transform.
        /// </summary>
        private readonly List<Vector3> ParallaxObjectsStartPosition = new List<Vector3>();

        /// <summary>
        /// Reference point for systemic needle move.
        /// </summary>
        private Vector2 ReferencePoint;

        /// <summary>
        /// Tween that moves reference point along X axis.
        /// </summary>
        private Tween XTween;

        /// <summary>
        /// Tween that moves reference point along Y axis.
        /// </summary>
        private Tween YTween;

        // Methods Unity

        private void Awake()
        {
            ReferencePoint = new Vector2(Screen.width / 2f, Screen.height / 2f);
            for (var i = 0; i < ParallaxObjects.Count; i++)
            {
                ParallaxObjectsStartPosition.Add(ParallaxObjects[i].localPosition);
            }
        }

        private void OnEnable()
        {
            if (UseAutoParallaxMovement)
            {
                StartAnimationFromPointToPoint(false);
            }
        }

        private void Update()
        {
            //** update current resolution when window size is changed due to drag
            if (!Screen.width.Equals((int)ScreenResolution.x) || !Screen.height.Equals((int)ScreenResolution.y))
            {
                ScreenResolution = new Vector2(Screen.width, Screen.height);
            }

            //** Detecting distance from the mouse to the center of the object
            var tempPoint = new Vector2();
            if (UseAutoParallaxMovement)
            {
                tempPoint = ReferencePoint;
            }
            else
            {
                tempPoint = Input.mousePosition;
            }

            // Maps the point to -1 to 1 on each axis. Example: on a 1920x1080 screen, a mouse at
            // (1440, 540) gives (0.5, 0).
            var offset = (tempPoint / ScreenResolution - SubtractValue) * 2f;
            for (var i = 0; i < ParallaxObjects.Count; i++)
            {
                // Objects that have no matching entry in ParallaxMaxValues are left where they
                // are.
                if (i >= ParallaxMaxValues.Count)
                {
                    return;
                }

                // A negative max value moves that object against the cursor; its magnitude sets
                // how far it can move.
                var tempXInverter = ParallaxMaxValues[i].x < 0f ? -1 : 1;
                var tempYInverter = ParallaxMaxValues[i].y < 0f ? -1 : 1;

                var tempXMovement = System.Math.Abs(ParallaxMaxValues[i].x);
                var tempYMovement = System.Math.Abs(ParallaxMaxValues[i].y);
                // The clamp limits movement to the max value even when the mouse is outside the
                // window. Example: a max of (-40, 20) with an offset of (0.5, 0) moves the object
                // by (-20, 0).
                var tempOffset = new Vector2(Mathf.Clamp(tempXMovement * offset.x * tempXInverter, -tempXMovement, tempXMovement),
                    Mathf.Clamp(tempYMovement * offset.y * tempYInverter, -tempYMovement, tempYMovement));
                // The offset is added to the position captured in Awake, so it never builds up
                // from frame to frame.
                ParallaxObjects[i].localPosition = ParallaxObjectsStartPosition[i] + new Vector3(tempOffset.x, tempOffset.y, 0f);
            }
        }

        private void StartAnimationFromPointToPoint(bool invert)
        {
            // Alternates between the right and left screen edges at a random height, so the
            // reference point sweeps back and forth.
            var tempPoint = new Vector2(invert ? 0 : Screen.width, Random.Range(0, Screen.height));

            // SetUpdate(true) runs the tweens on unscaled time, so the effect keeps moving while
            // time is scaled or paused.
            XTween = DOTween.To(() => ReferencePoint.x, x => ReferencePoint.x = x, tempPoint.x, AnimationTimeFromPointToPoint).SetUpdate(true).SetEase(AnimationCurve);
            YTween = DOTween.To(() => ReferencePoint.y, y => ReferencePoint.y = y, tempPoint.y, AnimationTimeFromPointToPoint).SetUpdate(true).SetEase(AnimationCurve);

            // Only the X tween chains the next leg; both tweens share one duration, so they end
            // together.
            XTween.OnComplete(() =>
            {
                StartAnimationFromPointToPoint(!invert);
            });
        }

        private void OnDisable()
        {
            // Killing the X tween also stops the OnComplete chain; OnEnable then starts a fresh
            // sweep.
            XTween?.Kill();
            YTween?.Kill();
        }

        private void InvertFirstXValues(int valuesAmount)
        {
            // Flips the sign of both axes for the first valuesAmount entries, which reverses their
            // direction of movement.
            for (var i = 0; i < ParallaxMaxValues.Count; i++)
            {
                if (i >= valuesAmount)
                {
                    return;
                }

                ParallaxMaxValues[i] = -ParallaxMaxValues[i];
            }
        }
    }
}
