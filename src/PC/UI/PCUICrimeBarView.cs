/*
 * Places the police label along the crime bar from a crime view model and shows the slider only
 * when the gap between total and current crime is wide enough.
 */
using DG.Tweening;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;

namespace PC.UI
{
    public class PCUICrimeBarView : PCUIView, IView<PCClusterCrimeManagerViewModel>
    {
        [SerializeField]
        private RectTransform PoliceLabelRect;
        [SerializeField]
        private RectTransform PoliceLabelSliderRect;

        private const float BarSizeFactor = 3.2f;

        public void Set(PCClusterCrimeManagerViewModel viewModel)
        {
            // Example: label width 40, total 100, crime 60 give a gap of 40 and y = -20 - 40/2*3.2
            // = -84; the slider shows because 40*3.2 = 128 is at least 40.
            var l = -PoliceLabelRect.sizeDelta.x / 2.0f - (viewModel.TotalCrimeValue - viewModel.CrimeValue) / 2.0f * BarSizeFactor;
            PoliceLabelRect.anchoredPosition = new Vector2(0f, l);

            bool b = (viewModel.TotalCrimeValue - viewModel.CrimeValue) * BarSizeFactor >= PoliceLabelRect.sizeDelta.x;
            PoliceLabelSliderRect.gameObject.SetActive(b);


        }
    }
}
