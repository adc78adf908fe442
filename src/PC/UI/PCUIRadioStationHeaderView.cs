/*
 * Header view for a radio station panel. It writes the header text to a TextMeshPro label and
 * passes start and stop calls to an in-progress animation, with no state of its own.
 */
using PC;
using PC.GameEvents;
using PC.Scenarios;
using VM;
using TMPro;
using UnityEngine;

namespace PC.UI
{
    public class PCUIRadioStationHeaderView : PCUIView
    {
        [SerializeField] private TextMeshProUGUI Header = default;
        [SerializeField] private PCUIInProgressAnimation InProgressAnimation = default;

        public void SetHeader(string text)
        {
            Header.SetText(text, true);
        }

        public void StartAnimation()
        {
            InProgressAnimation.StartAnimation();
        }

        public void StopAnimation()
        {
            InProgressAnimation.StopAnimation();
        }
    }
}
