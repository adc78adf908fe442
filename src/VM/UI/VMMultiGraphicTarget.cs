using System;
using UnityEngine;
using UnityEngine.UI;

namespace VM.UI
{
    /// <summary>
    /// One more graphic that a multi-graphic button or toggle tints with its state, with tints of
    /// its own and a tint for a toggle that is on.
    /// </summary>
    [Serializable]
    public class VMMultiGraphicTarget
    {
        public Graphic Graphic;
        public ColorBlock Colors = ColorBlock.defaultColorBlock;
        public Color IsOnColor = Color.white;

        [NonSerialized] private Color FadeFrom;
        [NonSerialized] private Color FadeTo;
        [NonSerialized] private float FadeElapsed;
        [NonSerialized] private float FadeDuration;
        [NonSerialized] private bool Fading;

        public Image Image => Graphic as Image;

        /// <summary>
        /// Starts the change to the tint of the state: at once, or over the fade duration as the
        /// owner's updates go by.
        /// </summary>
        internal void SetState(VMSelectionState state, bool isOn, bool instant, float fadeDuration)
        {
            if (!Graphic)
            {
                return;
            }
            FadeFrom = Graphic.color;
            FadeTo = ColorOf(state, isOn);
            FadeElapsed = 0f;
            FadeDuration = instant ? 0f : fadeDuration;
            Fading = true;
            UpdateFade(0f);
        }

        internal void UpdateFade(float deltaTime)
        {
            if (!Fading || !Graphic)
            {
                return;
            }
            FadeElapsed += deltaTime;
            float progress = FadeDuration > 0f ? Mathf.Clamp01(FadeElapsed / FadeDuration) : 1f;
            Graphic.color = Color.Lerp(FadeFrom, FadeTo, progress);
            Fading = progress < 1f;
        }

        private Color ColorOf(VMSelectionState state, bool isOn)
        {
            switch (state)
            {
                case VMSelectionState.Disabled:
                    return Colors.disabledColor;
                case VMSelectionState.Pressed when !isOn:
                    return Colors.pressedColor;
                case VMSelectionState.Selected when !isOn:
                    return Colors.selectedColor;
                case VMSelectionState.Highlighted when !isOn:
                    return Colors.highlightedColor;
                default:
                    return isOn ? IsOnColor : Colors.normalColor;
            }
        }
    }
}
