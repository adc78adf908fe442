using System;
using System.Collections;
using UnityEngine;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the pause menu's tip: shows the tip it is set with and, once started, asks for
    /// the next random tip every <see cref="TipDuration"/> seconds of real time while it is
    /// enabled.
    /// </summary>
    public class PCTipsAndTricksViewModel : MVVMGenericDefaultViewModel<PCTipsAndTricksModel>
    {
        [SerializeField] private float TipDuration;

        private Action GenerateNextTip;
        private Coroutine ShowingTips;

        [MVVMBiding] public string TipHeader => Model != null && Model.TipValid ? Model.TipHeaderKey.GetTranslationFromId() : string.Empty;

        [MVVMBiding] public string TipContent => Model != null && Model.TipValid ? Model.TipContentKey.GetTranslationFromId() : string.Empty;

        /// <summary>
        /// Sets what is called to put the next tip in.
        /// </summary>
        public void RegisterNextRandomTipGeneration(Action generateNextTip)
        {
            GenerateNextTip = generateNextTip;
        }

        /// <summary>
        /// Starts the tip rotation again from now.
        /// </summary>
        public void StartShowingTips()
        {
            if (ShowingTips != null)
            {
                StopCoroutine(ShowingTips);
            }
            ShowingTips = isActiveAndEnabled && TipDuration > 0f ? StartCoroutine(ShowNextTips()) : null;
        }

        private IEnumerator ShowNextTips()
        {
            while (true)
            {
                yield return new WaitForSecondsRealtime(TipDuration);
                GenerateNextTip?.Invoke();
            }
        }

        private void OnDisable()
        {
            ShowingTips = null;
        }
    }
}
