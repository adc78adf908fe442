// Stand-in for UnityEngine.UI.ContentSizeFitter (Unity engine), written for this project's stand-in
// engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Sizes its own rectangle to what its content asks for (its layout group, text or image).
    /// </summary>
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        [SerializeField]
        private FitMode HorizontalFit;

        [SerializeField]
        private FitMode VerticalFit;

        public FitMode horizontalFit
        {
            get => HorizontalFit;
            set
            {
                HorizontalFit = value;
                SetDirty();
            }
        }

        public FitMode verticalFit
        {
            get => VerticalFit;
            set
            {
                VerticalFit = value;
                SetDirty();
            }
        }

        public void SetLayoutHorizontal() => Fit(RectTransform.Axis.Horizontal, HorizontalFit);

        public void SetLayoutVertical() => Fit(RectTransform.Axis.Vertical, VerticalFit);

        private void Fit(RectTransform.Axis axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained || !(transform is RectTransform rect))
            {
                return;
            }
            float size = mode == FitMode.MinSize ? LayoutRebuilder.MinSize(rect, (int)axis) : LayoutRebuilder.PreferredSize(rect, (int)axis);
            rect.SetSizeWithCurrentAnchors(axis, size);
        }

        private void SetDirty() => LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);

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

        /// <summary>
        /// Unity's fitter has no LateUpdate, and Unity rebuilds pending layouts before the canvas
        /// renders. Here each fitter's LateUpdate flushes them.
        /// </summary>
        private void LateUpdate() => LayoutRebuilder.RebuildPending();
    }
}
