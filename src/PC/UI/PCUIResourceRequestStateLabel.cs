/*
 * Label for a logistics request, with a state text and a progress slider that can be shown or
 * hidden.
 */
using System;
using System.Collections.Generic;
using PC.Logistics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIResourceRequestStateLabel : PCUIBasicLabel
    {
        [SerializeField]
        private TextMeshProUGUI StateText;

        [SerializeField]
        public Slider ProgressSlider;

        private ELogisticRequestState RequestState;

        private Dictionary<ELogisticRequestState, PCUILabelStateVisualData> VisualsByStates = new Dictionary<ELogisticRequestState, PCUILabelStateVisualData>();

        public Action ClearCallbacksActionData;

        /// <summary>
        /// Requires ProgressSlider to be assigned, because neither method checks for it.
        /// </summary>
        public void HideSlider()
        {
            ProgressSlider.gameObject.TrySetActive(false);
        }

        public void ShowSlider()
        {
            ProgressSlider.gameObject.TrySetActive(true);
        }
    }
}
