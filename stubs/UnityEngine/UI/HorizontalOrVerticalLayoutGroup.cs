// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup and
// VerticalLayoutGroup (Unity engine), written for this project's stand-in engine.
using System;
using System.Linq;

namespace UnityEngine.UI
{
    /// <summary>
    /// Lines its children up along one axis with spacing between them. The children keep their own
    /// sizes, their size deltas once anchored to the group's corner (Unity's "control child size"
    /// off), so the group asks for the sum of them along its axis and the largest across it, plus
    /// padding.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private float Spacing;

        public float spacing
        {
            get => Spacing;
            set
            {
                Spacing = value;
                SetDirty();
            }
        }

        protected abstract int MainAxis { get; }

        private void CalculateAlong(int axis)
        {
            var sizes = LayoutChildren().Select(c => c.sizeDelta[axis]).ToList();
            float inset = axis == 0 ? padding.horizontal : padding.vertical;
            float content = axis == MainAxis
                ? sizes.Sum() + Spacing * Math.Max(0, sizes.Count - 1)
                : sizes.DefaultIfEmpty(0f).Max();
            var preferred = PreferredSize;
            preferred[axis] = inset + content;
            PreferredSize = preferred;
        }

        private void SetAlong(int axis)
        {
            float position = axis == 0 ? padding.left : padding.top;
            foreach (var child in LayoutChildren())
            {
                PlaceChild(child, axis, position, null);
                if (axis == MainAxis)
                {
                    position += child.sizeDelta[axis] + Spacing;
                }
            }
        }

        public override void CalculateLayoutInputHorizontal() => CalculateAlong(0);

        public override void CalculateLayoutInputVertical() => CalculateAlong(1);

        public override void SetLayoutHorizontal() => SetAlong(0);

        public override void SetLayoutVertical() => SetAlong(1);
    }

    /// <summary>
    /// Lines its children up from left to right.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override int MainAxis => 0;
    }

    /// <summary>
    /// Lines its children up from top to bottom.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override int MainAxis => 1;
    }
}
