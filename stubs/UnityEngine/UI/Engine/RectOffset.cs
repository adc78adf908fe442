// Stand-in for UnityEngine.RectOffset (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Insets from the four edges of a rectangle, as layout groups use for padding.
    /// </summary>
    [Serializable]
    public class RectOffset
    {
        [SerializeField]
        private int Left;

        [SerializeField]
        private int Right;

        [SerializeField]
        private int Top;

        [SerializeField]
        private int Bottom;

        public int left
        {
            get => Left;
            set => Left = value;
        }

        public int right
        {
            get => Right;
            set => Right = value;
        }

        public int top
        {
            get => Top;
            set => Top = value;
        }

        public int bottom
        {
            get => Bottom;
            set => Bottom = value;
        }

        public int horizontal => Left + Right;

        public int vertical => Top + Bottom;
    }
}
