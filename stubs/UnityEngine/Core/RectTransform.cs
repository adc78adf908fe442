// Stand-in for UnityEngine.RectTransform (Unity engine): anchors, pivot and the rectangle they give.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A transform placed in its parent's rectangle by anchors, pivot, anchored position and size delta.
    /// The local position follows from them, as in Unity.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        private float PositionZ;

        /// <summary>
        /// Not a member of Unity's RectTransform. Only the sizeDelta setter raises it, after the
        /// messages.
        /// </summary>
        public event Action<RectTransform> DimensionsChanged;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        private Vector2 SizeDelta = new Vector2(100f, 100f);

        public Vector2 sizeDelta
        {
            get => SizeDelta;
            set
            {
                if (SizeDelta == value)
                {
                    return;
                }
                SizeDelta = value;
                // Sent only when sizeDelta itself changes. Setting anchorMin or anchorMax, or
                // resizing the parent, changes rect here without any
                // OnRectTransformDimensionsChange, while Unity sends it whenever the rectangle's
                // size changes.
                Messages.Send(this, "OnRectTransformDimensionsChange");
                foreach (var component in gameObject.GetComponents<Component>())
                {
                    if (component != this)
                    {
                        Messages.Send(component, "OnRectTransformDimensionsChange");
                    }
                }
                DimensionsChanged?.Invoke(this);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(anchoredPosition.x, anchoredPosition.y, PositionZ);
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                PositionZ = value.z;
            }
        }

        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0, 0, 0, 0);

        /// <summary>
        /// The point of the parent's rectangle that the anchors and the pivot refer to.
        /// </summary>
        private Vector2 AnchorReference
        {
            get
            {
                var parentRect = ParentRect;
                var anchor = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                return new Vector2(parentRect.xMin + anchor.x * parentRect.width, parentRect.yMin + anchor.y * parentRect.height);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                var reference = AnchorReference;
                return new Vector3(reference.x + anchoredPosition.x, reference.y + anchoredPosition.y, PositionZ);
            }
            set
            {
                var reference = AnchorReference;
                anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
                PositionZ = value.z;
            }
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var delta = value - offsetMin;
                sizeDelta -= delta;
                anchoredPosition += Vector2.Scale(delta, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var delta = value - offsetMax;
                sizeDelta += delta;
                anchoredPosition += Vector2.Scale(delta, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentRect.size;
            var delta = sizeDelta;
            if (axis == Axis.Horizontal)
            {
                delta.x = size - parentSize.x * (anchorMax.x - anchorMin.x);
            }
            else
            {
                delta.y = size - parentSize.y * (anchorMax.y - anchorMin.y);
            }
            sizeDelta = delta;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool fromEnd = edge == Edge.Top || edge == Edge.Right;
            float anchor = fromEnd ? 1f : 0f;
            var min = anchorMin;
            var max = anchorMax;
            var delta = sizeDelta;
            var position = anchoredPosition;
            min[axis] = anchor;
            max[axis] = anchor;
            delta[axis] = size;
            position[axis] = fromEnd ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
            anchorMin = min;
            anchorMax = max;
            anchoredPosition = position;
            sizeDelta = delta;
        }

        /// <summary>
        /// With a null array or one shorter than four this stub throws, while Unity logs an error
        /// and returns.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        /// <summary>
        /// Empty in this stub, while Unity recomputes the transform's internal data here. This stub
        /// computes rect and localPosition on each read, so nothing is cached to refresh.
        /// </summary>
        public void ForceUpdateRectTransforms()
        {
        }

        internal override void CopyFrom(Transform original)
        {
            base.CopyFrom(original);
            if (original is RectTransform rectOriginal)
            {
                anchorMin = rectOriginal.anchorMin;
                anchorMax = rectOriginal.anchorMax;
                anchoredPosition = rectOriginal.anchoredPosition;
                SizeDelta = rectOriginal.SizeDelta;
                pivot = rectOriginal.pivot;
                PositionZ = rectOriginal.PositionZ;
            }
        }
    }
}
