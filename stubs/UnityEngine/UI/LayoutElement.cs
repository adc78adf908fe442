// Stand-in for UnityEngine.UI.LayoutElement (Unity engine), written for this project's stand-in
// engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Overrides the sizes an object reports to layout (a negative size means "not set"), or takes
    /// it out of its parent's layout.
    /// </summary>
    public class LayoutElement : UIBehaviour
    {
        [SerializeField]
        private bool IgnoreLayout;

        [SerializeField]
        private float MinWidth = -1f;

        [SerializeField]
        private float PreferredWidth = -1f;

        [SerializeField]
        private float PreferredHeight = -1f;

        [SerializeField]
        private float FlexibleHeight = -1f;

        public bool ignoreLayout
        {
            get => IgnoreLayout;
            set => Change(ref IgnoreLayout, value);
        }

        public float minWidth
        {
            get => MinWidth;
            set => Change(ref MinWidth, value);
        }

        public float preferredWidth
        {
            get => PreferredWidth;
            set => Change(ref PreferredWidth, value);
        }

        public float preferredHeight
        {
            get => PreferredHeight;
            set => Change(ref PreferredHeight, value);
        }

        public float flexibleHeight
        {
            get => FlexibleHeight;
            set => Change(ref FlexibleHeight, value);
        }

        /// <summary>
        /// The set preferred size along an axis (0 horizontal, 1 vertical), or a negative number.
        /// </summary>
        internal float Preferred(int axis) => axis == 0 ? PreferredWidth : PreferredHeight;

        /// <summary>
        /// The set minimum size along an axis, or a negative number.
        /// </summary>
        internal float Min(int axis) => axis == 0 ? MinWidth : -1f;

        private void Change<T>(ref T field, T value)
        {
            if (!Equals(field, value))
            {
                field = value;
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }

        protected override void OnDisable()
        {
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            base.OnDisable();
        }
    }
}
