// Stand-in for UnityEngine.UI.Navigation (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// Where a selectable's selection goes on a move: to the neighbours named here (explicit), to
    /// the nearest selectable in the direction (automatic, horizontal, vertical), or nowhere.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField]
        private Mode NavigationMode;

        [SerializeField]
        private Selectable SelectOnUp;

        [SerializeField]
        private Selectable SelectOnDown;

        [SerializeField]
        private Selectable SelectOnLeft;

        [SerializeField]
        private Selectable SelectOnRight;

        public Mode mode
        {
            get => NavigationMode;
            set => NavigationMode = value;
        }

        public Selectable selectOnUp
        {
            get => SelectOnUp;
            set => SelectOnUp = value;
        }

        public Selectable selectOnDown
        {
            get => SelectOnDown;
            set => SelectOnDown = value;
        }

        public Selectable selectOnLeft
        {
            get => SelectOnLeft;
            set => SelectOnLeft = value;
        }

        public Selectable selectOnRight
        {
            get => SelectOnRight;
            set => SelectOnRight = value;
        }
    }
}
