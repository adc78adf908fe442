// Stand-in for UnityEngine.UI.Slider (Unity engine), written for this project's stand-in engine.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A value between a minimum and a maximum, whole numbers if asked. A press sets it from where
    /// the pointer lies along the slider's rectangle; a move along its axis steps it.
    /// </summary>
    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private Direction SliderDirection;

        [SerializeField]
        private float MinValue;

        [SerializeField]
        private float MaxValue = 1f;

        [SerializeField]
        private bool WholeNumbers;

        [SerializeField]
        private float Value;

        [SerializeField]
        private SliderEvent OnValueChanged = new SliderEvent();

        public Direction direction
        {
            get => SliderDirection;
            set => SliderDirection = value;
        }

        /// <summary>
        /// The lower end; the value is clamped again, and reported if that changes it.
        /// </summary>
        public float minValue
        {
            get => MinValue;
            set
            {
                MinValue = value;
                Set(Value, true);
            }
        }

        public float maxValue
        {
            get => MaxValue;
            set
            {
                MaxValue = value;
                Set(Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => WholeNumbers;
            set
            {
                WholeNumbers = value;
                Set(Value, true);
            }
        }

        public float value
        {
            get => WholeNumbers ? Mathf.Round(Value) : Value;
            set => Set(value, true);
        }

        public SliderEvent onValueChanged
        {
            get => OnValueChanged;
            set => OnValueChanged = value;
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private float Normalized => Mathf.Approximately(MinValue, MaxValue) ? 0f : Mathf.InverseLerp(MinValue, MaxValue, value);

        private bool Reversed => SliderDirection == Direction.RightToLeft || SliderDirection == Direction.TopToBottom;

        private bool Horizontal => SliderDirection == Direction.LeftToRight || SliderDirection == Direction.RightToLeft;

        /// <summary>
        /// This stub only stores and reports the value. Unity's Slider also updates its fill and
        /// handle rectangles at this point.
        /// </summary>
        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, Mathf.Min(MinValue, MaxValue), Mathf.Max(MinValue, MaxValue));
            if (WholeNumbers)
            {
                clamped = Mathf.Round(clamped);
            }
            if (Value == clamped)
            {
                return;
            }
            Value = clamped;
            if (sendCallback)
            {
                OnValueChanged.Invoke(clamped);
            }
        }

        /// <summary>
        /// A left press on a usable slider puts the value where the pointer is along the slider.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            base.OnPointerDown(eventData);
            var rect = OwnRect;
            // This stub measures against the slider's own rectangle with no camera. Unity's Slider
            // measures against its handle or fill area using the press event's camera, and it
            // keeps the grab offset when the handle itself is pressed.
            if (rect == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, null, out var local))
            {
                return;
            }
            int axis = Horizontal ? 0 : 1;
            float length = rect.rect.size[axis];
            if (length <= 0f)
            {
                return;
            }
            float fraction = Mathf.Clamp01((local[axis] - rect.rect.position[axis]) / length);
            Set(Mathf.Lerp(MinValue, MaxValue, Reversed ? 1f - fraction : fraction), true);
        }

        /// <summary>
        /// A move along the slider's axis steps the value (a tenth of the range, or one for whole
        /// numbers); other moves navigate.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            bool alongAxis = Horizontal
                ? eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right
                : eventData.moveDir == MoveDirection.Up || eventData.moveDir == MoveDirection.Down;
            // Here only an explicit neighbour turns a move along the axis into navigation. Unity's
            // Slider also navigates when automatic navigation finds a selectable in that
            // direction, and it steps the value only when none is found.
            if (!alongAxis || navigation.mode == Navigation.Mode.Explicit && Neighbour(eventData.moveDir) != null)
            {
                base.OnMove(eventData);
                return;
            }
            bool forward = eventData.moveDir == MoveDirection.Right || eventData.moveDir == MoveDirection.Up;
            float step = WholeNumbers ? 1f : (MaxValue - MinValue) * 0.1f;
            Set(value + (forward != Reversed ? step : -step), true);
        }

        private Selectable Neighbour(MoveDirection direction)
        {
            switch (direction)
            {
                case MoveDirection.Left:
                    return navigation.selectOnLeft;
                case MoveDirection.Right:
                    return navigation.selectOnRight;
                case MoveDirection.Up:
                    return navigation.selectOnUp;
                default:
                    return navigation.selectOnDown;
            }
        }

        private RectTransform OwnRect => transform as RectTransform;
    }
}
