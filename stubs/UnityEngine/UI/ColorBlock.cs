// Stand-in for UnityEngine.UI.ColorBlock (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// The tints of a selectable's states.
    /// </summary>
    [Serializable]
    public struct ColorBlock
    {
        /// <summary>
        /// Unity's ColorBlock also holds colorMultiplier and fadeDuration, which this stub leaves
        /// out.
        /// </summary>
        [SerializeField]
        private Color NormalColor;

        [SerializeField]
        private Color HighlightedColor;

        [SerializeField]
        private Color PressedColor;

        [SerializeField]
        private Color SelectedColor;

        [SerializeField]
        private Color DisabledColor;

        /// <summary>
        /// Unity's tints for a new selectable.
        /// </summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            NormalColor = new Color(1f, 1f, 1f, 1f),
            HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            PressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            SelectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            DisabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f)
        };

        public Color normalColor
        {
            get => NormalColor;
            set => NormalColor = value;
        }

        public Color highlightedColor
        {
            get => HighlightedColor;
            set => HighlightedColor = value;
        }

        public Color pressedColor
        {
            get => PressedColor;
            set => PressedColor = value;
        }

        public Color selectedColor
        {
            get => SelectedColor;
            set => SelectedColor = value;
        }

        public Color disabledColor
        {
            get => DisabledColor;
            set => DisabledColor = value;
        }
    }
}
