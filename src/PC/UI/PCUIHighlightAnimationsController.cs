/*
 * Makes a set of registered texts flash in step with one another. A LeanTween ping-pong colour
 * tween runs on a dummy RectTransform's Image, and every tween update copies that Image's colour
 * onto each registered text. Initialize hooks register, unregister and clear to the price-check
 * event. The tween starts with the first registration. It is cancelled when the last text is
 * removed or on Clear, which leaves the dummy and the texts white. The tween ignores time scale,
 * so the flashing continues while game time is paused.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIHighlightAnimationsController : MonoBehaviour
    {
        #region Inspector Fields

        /// <summary>
        /// Used as the tween duration, so each half of the ping-pong between the two colours lasts
        /// this many seconds.
        /// </summary>
        [SerializeField] private float FlashingTextSpeed = 0.1f;

        [Inject] private PCPriceCheckEvent PriceCheckEvent;

        public Color FlashingTextColorOne;
        public Color FlashingTextColorTwo;

        #endregion

        [SerializeField] private RectTransform FlashTextDummy;

        #region Private Fields

        /// <summary>
        /// Cached lazily from FlashTextDummy, because UpdateText reads the colour from here on
        /// every tween update.
        /// </summary>
        private Image FlashTextDummyImage;
        private List<TextMeshProUGUI> FlashingTexts = new List<TextMeshProUGUI>();

        #endregion

        #region Public Methods

        public void Initialize()
        {
            PriceCheckEvent.RegisterText += RegisterText;
            PriceCheckEvent.UnregisterText += UnRegisterText;
            PriceCheckEvent.ClearPriceCheck += Clear;
        }

        public void RegisterText(TextMeshProUGUI text)
        {
            // The cache must be filled before FlashText starts the tween, whose updates
            // dereference FlashTextDummyImage.
            if (!FlashTextDummyImage)
            {
                FlashTextDummyImage = FlashTextDummy.GetComponent<Image>();
            }

            // A text that is already registered is ignored, so it is never added twice or
            // restarted.
            if (!FlashingTexts.Contains(text))
            {
                FlashingTexts.Add(text);
                FlashText(text);
            }
        }

        public void UnRegisterText(TextMeshProUGUI text)
        {
            if (FlashingTexts.Contains(text))
            {
                // The text is reset to white here because UpdateText stops touching it once it
                // leaves the list.
                text.color = Color.white;
                FlashingTexts.Remove(text);

                if (FlashingTexts.Count == 0)
                {
                    StopFlashingText();
                }
            }
        }

        #endregion

        #region Private Methods

        private void FlashText(TextMeshProUGUI text)
        {
            // The dummy colour is set back to the first colour on every registration, even while a
            // tween is running.
            FlashTextDummy.GetComponent<Image>().color = FlashingTextColorOne;

            // Only one tween runs at a time. Later registrations simply join the texts that the
            // running tween updates.
            if (!LeanTween.isTweening(FlashTextDummy.gameObject))
            {
                LeanTween.color(FlashTextDummy, FlashingTextColorTwo, FlashingTextSpeed).setLoopPingPong().setOnUpdate(UpdateText).setIgnoreTimeScale(true);
            }
        }

        private void UpdateText(float a = 0)
        {
            foreach (var text in FlashingTexts)
            {
                text.color = FlashTextDummyImage.color;
            }
        }

        /// <summary>
        /// StopFlashingText runs before the list is cleared, so its UpdateText call turns every
        /// current text white first.
        /// </summary>
        public void Clear()
        {
            StopFlashingText();
            FlashingTexts.Clear();
        }

        /// <summary>
        /// Only texts in the flashing set are unregistered; other texts are skipped. Once the set
        /// empties, the flashing stops.
        /// </summary>
        public void Clear(List<TextMeshProUGUI> texts)
        {
            foreach (var text in texts)
            {
                if (FlashingTexts.Contains(text))
                {
                    UnRegisterText(text);
                }
            }
        }

        private void StopFlashingText()
        {
            // This method can run through Clear before any text was registered, so the cache may
            // still be empty here.
            if (!FlashTextDummyImage)
            {
                FlashTextDummyImage = FlashTextDummy.GetComponent<Image>();
            }
            LeanTween.cancel(FlashTextDummy.gameObject);
            FlashTextDummyImage.color = Color.white;
            UpdateText();
        }

        #endregion
    }
}
