// Stand-in for UnityEngine.UI.Scrollbar (Unity engine), written for this project's stand-in engine.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// A scroll position from 0 to 1 that a scroll rect follows and drives.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private Direction ScrollDirection;

        [SerializeField]
        private float Value;

        [SerializeField]
        private ScrollEvent OnValueChanged = new ScrollEvent();

        public Direction direction
        {
            get => ScrollDirection;
            set => ScrollDirection = value;
        }

        public float value
        {
            get => Value;
            set => Set(value, true);
        }

        public ScrollEvent onValueChanged
        {
            get => OnValueChanged;
            set => OnValueChanged = value;
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>
        /// This stub only clamps the value to 0..1. Unity's Scrollbar also snaps the value to its
        /// number of steps and moves its handle, and neither happens here.
        /// </summary>
        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp01(input);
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
    }
}
