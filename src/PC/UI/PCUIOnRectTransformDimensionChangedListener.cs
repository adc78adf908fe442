namespace PC.UI
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Events;
    using Zenject;

    /// <summary>
    /// Handles OnRectTransformDimensionsChanged event.
    /// </summary>
    public class PCUIOnRectTransformDimensionChangedListener : MonoBehaviour
    {
        public UnityEvent EventRectTransformDimensionsChanged;

        [Inject]
        private PCCoroutineManager CoroutineManager;

        [Inject]
        private IGameManager GameManager;

        private IEnumerator RecalculatingDimensionsCoroutine;

        /// <summary>
        /// Rect transform which will be observed.
        /// </summary>
        [SerializeField]
        private RectTransform ThisRectTransform;

        /// <summary>
        /// Flag is used to send a event (or action) in the same frame we are calling if a certain object size has changed.
        /// </summary>
        [SerializeField]
        private bool InvokeSameFrame;

        /// <summary>
        /// Cached width.
        /// </summary>
        private float CachedWidth;

        /// <summary>
        /// Cached height.
        /// </summary>
        private float CachedHeight;

        /// <summary>
        /// Flag inidicates that this script was fully initialized.
        /// </summary>
        private bool IsInitialized;

        // Methods Unity

        private void Awake()
        {
            // Size changes are ignored until the game is ready to play, so layout passes during
            // loading raise no event.
            if (!GameManager.IsGameReadyToPlay())
            {
                GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
            }
            else
            {
                OnGameReadyToPlay();
            }
        }

        private void OnDestroy()
        {
            ClearRecalculatingDimensionsCoroutine();

            if (GameManager != null)
            {
                GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
            }
        }

        // Private and shared methods

        private void OnGameReadyToPlay()
        {
            // Also removes the handler when it was called directly, without subscribing, when the
            // game was already ready.
            GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);
            IsInitialized = true;
        }

        /// <summary>
        /// Called by Unity when the dimensions of the rect transform change.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            if (!IsInitialized || PCGameController.gameReloadingOrQuitting)
            {
                return;
            }

            Invoke();
        }

        /// <summary>
        /// Public so callers can force a check; the event is raised only if width or height differs
        /// from the last checked values.
        /// </summary>
        public void Invoke()
        {
            if (InvokeSameFrame)
            {
                CheckDimensionsAndInvokeEvent();
                return;
            }

            // Repeated changes within one frame collapse into one check: the pending coroutine is
            // cancelled and a new one replaces it.
            ClearRecalculatingDimensionsCoroutine();
            CoroutineManager.CreateCoroutine(RecalculatingDimensionsCoroutine = InvokeDimensionsChangedCoroutine());
        }

        // Shared and Private methods

        private IEnumerator InvokeDimensionsChangedCoroutine()
        {
            //** Waiting one frame because RectTransform frame is not resolved properly sometimes on slow machines.
            yield return null;

            CheckDimensionsAndInvokeEvent();

            // Clears the stored reference once the coroutine has finished.
            ClearRecalculatingDimensionsCoroutine();
        }

        private void CheckDimensionsAndInvokeEvent()
        {
            var tempRect = ThisRectTransform.rect;

            var tempWidth = tempRect.width;
            var tempHeight = tempRect.height;

            // Exact float comparison: any change in size, however small, raises the event. The
            // cached values start at 0, so the first check raises the event for any size that is
            // not zero.
            if (!CachedWidth.Equals(tempWidth) || !CachedHeight.Equals(tempHeight))
            {
                EventRectTransformDimensionsChanged?.Invoke();
            }

            CachedWidth = tempWidth;
            CachedHeight = tempHeight;
        }

        private void ClearRecalculatingDimensionsCoroutine()
        {
            if (RecalculatingDimensionsCoroutine == null)
            {
                return;
            }

            CoroutineManager.CancelCoroutine(RecalculatingDimensionsCoroutine);
            RecalculatingDimensionsCoroutine = null;
        }
    }
}
