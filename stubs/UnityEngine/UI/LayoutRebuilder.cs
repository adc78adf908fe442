// Stand-in for UnityEngine.UI.LayoutRebuilder (Unity engine), written for this project's stand-in
// engine.
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace UnityEngine.UI
{
    /// <summary>
    /// Runs the layout of a UI subtree: first the sizes each object asks for, from the leaves up,
    /// then the fitters and groups that size and place the objects, from the root down; widths
    /// before heights, as Unity does. Layouts marked for rebuild run in the next late update of any
    /// layout component.
    /// </summary>
    public static class LayoutRebuilder
    {
        private static readonly HashSet<RectTransform> Pending = new HashSet<RectTransform>();
        private static bool Rebuilding;

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy)
            {
                return;
            }
            bool nested = Rebuilding;
            Rebuilding = true;
            try
            {
                for (int axis = 0; axis < 2; axis++)
                {
                    CalculateInputs(layoutRoot, axis);
                    SetLayouts(layoutRoot, axis);
                }
            }
            finally
            {
                Rebuilding = nested;
            }
        }

        /// <summary>
        /// Marks for rebuild the layout that the object belongs to: from it up through the parents
        /// that are layout groups. An object outside any layout, with no fitter or group of its
        /// own, has none.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || Rebuilding)
            {
                return;
            }
            var root = rect;
            for (var parent = rect.parent as RectTransform; parent != null && HasLayoutGroup(parent); parent = parent.parent as RectTransform)
            {
                root = parent;
            }
            if (root == rect && !HasLayoutGroup(rect) && !rect.GetComponents<ContentSizeFitter>().Any(f => f.isActiveAndEnabled))
            {
                return;
            }
            Pending.Add(root);
        }

        /// <summary>
        /// Rebuilds the layouts marked since the last time.
        /// </summary>
        internal static void RebuildPending()
        {
            if (Pending.Count == 0 || Rebuilding)
            {
                return;
            }
            var roots = Pending.ToList();
            Pending.Clear();
            foreach (var root in roots)
            {
                if (root != null)
                {
                    ForceRebuildLayoutImmediate(root);
                }
            }
        }

        private static bool HasLayoutGroup(Transform transform) => transform.GetComponents<LayoutGroup>().Any(g => g.isActiveAndEnabled);

        private static void CalculateInputs(RectTransform rect, int axis)
        {
            foreach (Transform child in rect)
            {
                if (child is RectTransform childRect && child.gameObject.activeInHierarchy)
                {
                    CalculateInputs(childRect, axis);
                }
            }
            foreach (var group in rect.GetComponents<LayoutGroup>().Where(g => g.isActiveAndEnabled))
            {
                if (axis == 0)
                {
                    group.CalculateLayoutInputHorizontal();
                }
                else
                {
                    group.CalculateLayoutInputVertical();
                }
            }
        }

        private static void SetLayouts(RectTransform rect, int axis)
        {
            foreach (var fitter in rect.GetComponents<ContentSizeFitter>().Where(f => f.isActiveAndEnabled))
            {
                if (axis == 0)
                {
                    fitter.SetLayoutHorizontal();
                }
                else
                {
                    fitter.SetLayoutVertical();
                }
            }
            foreach (var group in rect.GetComponents<LayoutGroup>().Where(g => g.isActiveAndEnabled))
            {
                if (axis == 0)
                {
                    group.SetLayoutHorizontal();
                }
                else
                {
                    group.SetLayoutVertical();
                }
            }
            foreach (Transform child in rect)
            {
                if (child is RectTransform childRect && child.gameObject.activeInHierarchy)
                {
                    SetLayouts(childRect, axis);
                }
            }
        }

        /// <summary>
        /// The size an object asks for along an axis: a layout element's preferred size if set,
        /// else the largest of what its layout group, text and image ask for.
        /// </summary>
        internal static float PreferredSize(RectTransform rect, int axis)
        {
            var element = rect.GetComponents<LayoutElement>().FirstOrDefault(e => e.isActiveAndEnabled);
            if (element != null && element.Preferred(axis) >= 0f)
            {
                return Mathf.Max(element.Preferred(axis), element.Min(axis));
            }
            float size = element != null ? Mathf.Max(0f, element.Min(axis)) : 0f;
            foreach (var group in rect.GetComponents<LayoutGroup>().Where(g => g.isActiveAndEnabled))
            {
                size = Mathf.Max(size, group.PreferredSize[axis]);
            }
            foreach (var text in rect.GetComponents<TMP_Text>().Where(t => t.isActiveAndEnabled))
            {
                size = Mathf.Max(size, axis == 0 ? text.preferredWidth : text.preferredHeight);
            }
            foreach (var image in rect.GetComponents<Image>().Where(i => i.isActiveAndEnabled && i.sprite != null))
            {
                size = Mathf.Max(size, image.sprite.rect.size[axis]);
            }
            return size;
        }

        /// <summary>
        /// The least size an object can take along an axis: a layout element's minimum if set, else
        /// what its layout group needs (children keep their sizes, so that is its preferred size).
        /// </summary>
        internal static float MinSize(RectTransform rect, int axis)
        {
            var element = rect.GetComponents<LayoutElement>().FirstOrDefault(e => e.isActiveAndEnabled);
            if (element != null && element.Min(axis) >= 0f)
            {
                return element.Min(axis);
            }
            float size = 0f;
            foreach (var group in rect.GetComponents<LayoutGroup>().Where(g => g.isActiveAndEnabled))
            {
                size = Mathf.Max(size, group.PreferredSize[axis]);
            }
            return size;
        }
    }
}
