// Stand-in for UnityEngine.UI.LayoutGroup (Unity engine), written for this project's stand-in engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Places its active children (those not ignoring layout) inside its rectangle less the padding,
    /// from the upper left, and works out the size it needs for them.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField]
        private RectOffset Padding = new RectOffset();

        /// <summary>
        /// The size the group asks for, as last calculated.
        /// </summary>
        [NonSerialized]
        internal Vector2 PreferredSize;

        public RectOffset padding
        {
            get => Padding;
            set
            {
                Padding = value;
                SetDirty();
            }
        }

        protected RectTransform rectTransform => transform as RectTransform;

        public abstract void CalculateLayoutInputHorizontal();

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        /// <summary>
        /// The children that take part in the layout, in order.
        /// </summary>
        protected List<RectTransform> LayoutChildren()
        {
            var children = new List<RectTransform>();
            foreach (Transform child in transform)
            {
                if (child is RectTransform rect && child.gameObject.activeInHierarchy
                    && !rect.GetComponents<LayoutElement>().Any(e => e.isActiveAndEnabled && e.ignoreLayout))
                {
                    children.Add(rect);
                }
            }
            return children;
        }

        /// <summary>
        /// Puts a child at a distance from the group's left or top edge along an axis, anchored to
        /// the upper left as Unity's layout does, and optionally sizes it.
        /// </summary>
        protected static void PlaceChild(RectTransform child, int axis, float position, float? size)
        {
            child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
            if (size.HasValue)
            {
                var delta = child.sizeDelta;
                delta[axis] = size.Value;
                child.sizeDelta = delta;
            }
            float length = child.sizeDelta[axis];
            var anchored = child.anchoredPosition;
            anchored[axis] = axis == 0 ? position + length * child.pivot.x : -position - length * (1f - child.pivot.y);
            child.anchoredPosition = anchored;
        }

        protected void SetDirty() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }

        private void OnRectTransformDimensionsChange() => SetDirty();

        private void LateUpdate() => LayoutRebuilder.RebuildPending();
    }
}
