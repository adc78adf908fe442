// Stand-in for UnityEngine.UI.ScrollRect (Unity engine), written for this project's stand-in engine.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A content rectangle moved inside a viewport by dragging, the wheel, its scrollbars or its
    /// velocity. The content is kept within the viewport (Unity's elastic spring-back happens at
    /// once), and its place is given as a normalized position: 0 at the left or bottom end, 1 at the
    /// right or top.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        /// <summary>
        /// Fixed in this stub, while Unity exposes a settable decelerationRate with this default
        /// and a settable inertia switch.
        /// </summary>
        private const float DecelerationRate = 0.135f;

        [SerializeField]
        private RectTransform Content;

        [SerializeField]
        private RectTransform Viewport;

        [SerializeField]
        private bool Horizontal = true;

        [SerializeField]
        private bool Vertical = true;

        [SerializeField]
        private float ScrollSensitivity = 1f;

        [SerializeField]
        private Scrollbar HorizontalScrollbar = null;

        [SerializeField]
        private Scrollbar VerticalScrollbar = null;

        [NonSerialized]
        private Vector2 Velocity;

        [NonSerialized]
        private bool Dragging;

        [NonSerialized]
        private Vector2 DragPointerStart;

        [NonSerialized]
        private Vector2 DragContentStart;

        [NonSerialized]
        private Vector2 PreviousPosition;

        public RectTransform content
        {
            get => Content;
            set => Content = value;
        }

        /// <summary>
        /// The visible area; the scroll rect's own rectangle when not set.
        /// </summary>
        public RectTransform viewport
        {
            get => Viewport;
            set => Viewport = value;
        }

        public bool horizontal
        {
            get => Horizontal;
            set => Horizontal = value;
        }

        public bool vertical
        {
            get => Vertical;
            set => Vertical = value;
        }

        public float scrollSensitivity
        {
            get => ScrollSensitivity;
            set => ScrollSensitivity = value;
        }

        /// <summary>
        /// Read-only here, while Unity lets both scrollbars be set and then moves its value
        /// listeners to the new ones.
        /// </summary>
        public Scrollbar horizontalScrollbar => HorizontalScrollbar;

        public Scrollbar verticalScrollbar => VerticalScrollbar;

        /// <summary>
        /// Content units a second; it moves the content each frame and slows down by inertia.
        /// </summary>
        public Vector2 velocity
        {
            get => Velocity;
            set => Velocity = value;
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(NormalizedPosition(0), NormalizedPosition(1));
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        /// <summary>
        /// Unity also has horizontalNormalizedPosition. Here the horizontal value is reached only
        /// through normalizedPosition.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get => NormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        private RectTransform ViewRect => Viewport != null ? Viewport : (RectTransform)transform;

        protected override void OnEnable()
        {
            base.OnEnable();
            HorizontalScrollbar?.onValueChanged.AddListener(SetHorizontalFromScrollbar);
            VerticalScrollbar?.onValueChanged.AddListener(SetVerticalFromScrollbar);
        }

        protected override void OnDisable()
        {
            HorizontalScrollbar?.onValueChanged.RemoveListener(SetHorizontalFromScrollbar);
            VerticalScrollbar?.onValueChanged.RemoveListener(SetVerticalFromScrollbar);
            Dragging = false;
            Velocity = Vector2.zero;
            base.OnDisable();
        }

        private void SetHorizontalFromScrollbar(float value) => SetNormalizedPosition(value, 0);

        private void SetVerticalFromScrollbar(float value) => SetNormalizedPosition(value, 1);

        #region Bounds

        /// <summary>
        /// The viewport's and the content's rectangles in the viewport's space.
        /// </summary>
        private void Bounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax)
        {
            var view = ViewRect.rect;
            viewMin = new Vector2(view.xMin, view.yMin);
            viewMax = new Vector2(view.xMax, view.yMax);
            if (Content == null)
            {
                contentMin = viewMin;
                contentMax = viewMax;
                return;
            }
            var corners = new Vector3[4];
            Content.GetWorldCorners(corners);
            contentMin = new Vector2(float.MaxValue, float.MaxValue);
            contentMax = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in corners)
            {
                var local = ViewRect.InverseTransformPoint(corner);
                contentMin = new Vector2(Mathf.Min(contentMin.x, local.x), Mathf.Min(contentMin.y, local.y));
                contentMax = new Vector2(Mathf.Max(contentMax.x, local.x), Mathf.Max(contentMax.y, local.y));
            }
        }

        private float NormalizedPosition(int axis)
        {
            Bounds(out var viewMin, out var viewMax, out var contentMin, out var contentMax);
            float hidden = contentMax[axis] - contentMin[axis] - (viewMax[axis] - viewMin[axis]);
            if (hidden <= 0f)
            {
                return viewMin[axis] > contentMin[axis] ? 1f : 0f;
            }
            return (viewMin[axis] - contentMin[axis]) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (Content == null)
            {
                return;
            }
            Bounds(out var viewMin, out var viewMax, out var contentMin, out var contentMax);
            float hidden = contentMax[axis] - contentMin[axis] - (viewMax[axis] - viewMin[axis]);
            float wantedMin = viewMin[axis] - value * hidden;
            var position = Content.anchoredPosition;
            float moved = position[axis] + wantedMin - contentMin[axis];
            if (Mathf.Abs(position[axis] - moved) > 0.01f)
            {
                position[axis] = moved;
                Content.anchoredPosition = position;
                var v = Velocity;
                v[axis] = 0f;
                Velocity = v;
            }
        }

        /// <summary>
        /// How far the content, moved by delta, must come back to stay within the viewport.
        /// </summary>
        private Vector2 Offset(Vector2 delta)
        {
            Bounds(out var viewMin, out var viewMax, out var contentMin, out var contentMax);
            var min = contentMin + delta;
            var max = contentMax + delta;
            var offset = Vector2.zero;
            if (Horizontal)
            {
                if (min.x > viewMin.x)
                {
                    offset.x = viewMin.x - min.x;
                }
                else if (max.x < viewMax.x)
                {
                    offset.x = viewMax.x - max.x;
                }
            }
            if (Vertical)
            {
                if (max.y < viewMax.y)
                {
                    offset.y = viewMax.y - max.y;
                }
                else if (min.y > viewMin.y)
                {
                    offset.y = viewMin.y - min.y;
                }
            }
            return offset;
        }

        /// <summary>
        /// Moves the content on the axes that scroll, kept within the viewport.
        /// </summary>
        private void MoveContent(Vector2 position)
        {
            var current = Content.anchoredPosition;
            if (!Horizontal)
            {
                position.x = current.x;
            }
            if (!Vertical)
            {
                position.y = current.y;
            }
            // This stub has no movementType, so the content is always clamped here, while Unity's
            // Unrestricted mode leaves it unclamped.
            position += Offset(position - current);
            Content.anchoredPosition = position;
        }

        #endregion

        #region Frame

        /// <summary>
        /// Moves the content by its velocity, slowing it down, then sets the scrollbars if the
        /// content moved.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (Content == null)
            {
                return;
            }
            float deltaTime = Time.unscaledDeltaTime;
            // While dragging, Unity measures the content's speed and keeps it after release for
            // inertia. This stub never sets Velocity from a drag, so releasing the pointer does
            // not fling the content.
            if (!Dragging && Velocity != Vector2.zero)
            {
                var v = Velocity;
                for (int axis = 0; axis < 2; axis++)
                {
                    v[axis] *= Mathf.Pow(DecelerationRate, deltaTime);
                    if (Mathf.Abs(v[axis]) < 1f)
                    {
                        v[axis] = 0f;
                    }
                }
                Velocity = v;
                MoveContent(Content.anchoredPosition + Velocity * deltaTime);
            }
            if (Content.anchoredPosition != PreviousPosition)
            {
                PreviousPosition = Content.anchoredPosition;
                // Only the value is set here. Unity also sets each scrollbar's size to the visible
                // share of the content, may hide the bars, and invokes onValueChanged, which this
                // stub lacks.
                if (HorizontalScrollbar != null)
                {
                    HorizontalScrollbar.value = NormalizedPosition(0);
                }
                if (VerticalScrollbar != null)
                {
                    VerticalScrollbar.value = NormalizedPosition(1);
                }
            }
        }

        #endregion

        #region Pointer

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || Content == null)
            {
                return;
            }
            Velocity = Vector2.zero;
            // The camera argument is always null in this stub, as it is in OnDrag. Unity passes
            // eventData.pressEventCamera, so on canvases rendered by a camera the pointer maps
            // differently.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, null, out DragPointerStart);
            DragContentStart = Content.anchoredPosition;
            Dragging = true;
        }

        /// <summary>
        /// Moves the content with the pointer since the drag began.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, null, out var pointer))
            {
                MoveContent(DragContentStart + pointer - DragPointerStart);
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Dragging = false;
            }
        }

        /// <summary>
        /// The wheel moves the content by the scroll delta times the sensitivity; on a scroll rect
        /// that scrolls one way only, either wheel axis moves it that way.
        /// </summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || Content == null)
            {
                return;
            }
            var delta = data.scrollDelta;
            delta.y *= -1f;
            if (Vertical && !Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    delta.y = delta.x;
                }
                delta.x = 0f;
            }
            if (Horizontal && !Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    delta.x = delta.y;
                }
                delta.y = 0f;
            }
            MoveContent(Content.anchoredPosition + delta * ScrollSensitivity);
        }

        #endregion
    }
}
