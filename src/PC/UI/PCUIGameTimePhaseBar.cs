/*
 * One coloured segment of the scrolling time slider that fades its label out as the strip carries
 * it past the slider's fade point. While enabled, it listens to the parent slider's tick event,
 * which delivers the fade x position. Each tick it works out its own left edge and fades across a
 * 100-unit window before that point. After passing the point, it latches fully transparent and
 * ignores further ticks.
 */
using PC.Citizens;
using UnityEngine;
using Zenject;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIGameTimePhaseBar : MonoBehaviour
    {
        [SerializeField]
        public TMPro.TextMeshProUGUI MilestoneText;
        [SerializeField]
        private GameObject MilestoneEndBorder;
        [SerializeField]
        private CanvasRenderer ObjectForColorAlphaChange;
        [SerializeField]
        private TMPro.TextMeshProUGUI TextToFade;
        [SerializeField]
        private RectTransform PositionOfObject;
        [SerializeField]
        private PCUIGameTimeSlider ParentSlider;
        private bool _ObjectOutOfScope = false;
        private bool _WasPassingDayLabel = false;
        

        private void OnDisable()
        {
            ParentSlider.EventOnTimeSliderTick -= CheckPositionAndChangeAlpha;
        }
        private void OnEnable()
        {
            // Removing the handler before adding it keeps at most one subscription, however often
            // the object is enabled.
            ParentSlider.EventOnTimeSliderTick -= CheckPositionAndChangeAlpha;
            ParentSlider.EventOnTimeSliderTick += CheckPositionAndChangeAlpha;
            
            // A bar that already passed the fade point stays hidden when re-enabled.
            if (_ObjectOutOfScope)
            {
                SetAlphaForObject(0);
            }
        }

        public void CheckPositionAndChangeAlpha(float xPos)
        {
            if (_ObjectOutOfScope)
            {
                return;
            }

            // Left edge of the bar: the parent's local x plus the anchored x minus half the bar's
            // width.
            var phasePosition = transform.parent.localPosition.x 
                                + (PositionOfObject.anchoredPosition.x - ((float) PositionOfObject.rect.width)/2);

            // More than 100 units right of the fade point, the bar is left untouched.
            if (phasePosition > xPos + 100)
            {
                return;
            }

            if (phasePosition <= xPos)
            {
                // At or past the point, the bar is hidden only if it was fading before. A bar that
                // is first seen already past the point returns without any alpha change.
                if (_WasPassingDayLabel)
                {
                    SetAlphaForObject(0);
                    _ObjectOutOfScope = true;
                }
                return;
            }

            // For example, a phasePosition of 150 with an xPos of 100 gives an alpha of 0.5.
            var alpha = (phasePosition - xPos) / 100;
            SetAlphaForObject(alpha);
            _WasPassingDayLabel = true;
        }

        private void SetAlphaForObject(float alpha)
        {
            // Text takes priority: when TextToFade is set, the CanvasRenderer is not faded.
            if (TextToFade)
            {
                var color = TextToFade.color;
                color.a = alpha;
                TextToFade.color = color;
            }
            else if (ObjectForColorAlphaChange)
            {
                ObjectForColorAlphaChange.SetAlpha(alpha);
            }
        }
    }
}
