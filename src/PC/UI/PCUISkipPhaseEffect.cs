/*
 * Fades an overlay in while the time manager's skip state is on and out when it turns off, raising
 * EventSkipStarts and EventSkipEnds as each fade begins. Awake subscribes to the state's skip
 * events and OnDestroy removes them; the Active flag ignores a repeated enable or disable.
 */
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace PC.UI
{
    public class PCUISkipPhaseEffect : MonoBehaviour
    {
        [Inject] private PCTimeManager TimeManager;
        [SerializeField] private CanvasGroup CanvasGroup;
        [SerializeField] private Canvas Canvas;

        [SerializeField] private float DisplayTime = 1f;

        public UnityEvent EventSkipStarts;

        public UnityEvent EventSkipEnds;

        private bool Active;

        private void Awake()
        {
            CanvasGroup.gameObject.SetActive(false);

            TimeManager.GetState().EventSkipEnabled += StartSkip;
            TimeManager.GetState().EventSkipDisabled += EndSkip;
        }

        private void StartSkip()
        {
            if (Active)
            {
                return;
            }

            Active = true;

            EventSkipStarts.Invoke();
            Canvas.enabled = true;

            CanvasGroup.gameObject.SetActive(true);

            // Cancelling first stops a running fade-out, whose completion would otherwise
            // deactivate the group just after this fade-in starts.
            LeanTween.cancel(CanvasGroup.gameObject);

            CanvasGroup.alpha = 0;

            // setIgnoreTimeScale makes the fade run on unscaled time, so its speed does not depend
            // on the time scale.
            LeanTween.alphaCanvas(CanvasGroup, 1, DisplayTime).setIgnoreTimeScale(true);
        }

        private void EndSkip()
        {
            if (!Active)
            {
                return;
            }

            Active = false;

            EventSkipEnds.Invoke();
            LeanTween.cancel(CanvasGroup.gameObject);

            CanvasGroup.alpha = 1;

            LeanTween.alphaCanvas(CanvasGroup, 0, DisplayTime).setIgnoreTimeScale(true).setOnComplete(() =>
            {
                CanvasGroup.gameObject.SetActive(false);
            });
        }

        private void OnDestroy()
        {
            // Skips unsubscribing when the time manager or its state is missing or already
            // destroyed.
            if (!TimeManager || !TimeManager.GetState())
            {
                return;
            }

            TimeManager.GetState().EventSkipEnabled -= StartSkip;
            TimeManager.GetState().EventSkipDisabled -= EndSkip;
        }
    }
}
