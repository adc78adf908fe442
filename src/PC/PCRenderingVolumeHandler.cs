using System;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// Keeps the rendering volumes in step with the UI: asks each frame whether a window that blurs
    /// the world is open and tells its listeners when that changes.
    /// </summary>
    public class PCRenderingVolumeHandler : MonoBehaviour
    {
        public static PCRenderingVolumeHandler Instance { get; private set; }

        /// <summary>
        /// Whether a window that blurs the world is open; set by the UI once it is ready.
        /// </summary>
        public Func<bool> AnyWindowWithBlurActive;

        public bool IsBlurVisible { get; private set; }

        public event Action<bool> EventBlurVisibilityChanged;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            bool blurVisible = AnyWindowWithBlurActive != null && AnyWindowWithBlurActive();
            if (blurVisible != IsBlurVisible)
            {
                IsBlurVisible = blurVisible;
                EventBlurVisibilityChanged?.Invoke(blurVisible);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
