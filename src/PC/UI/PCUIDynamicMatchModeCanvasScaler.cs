using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI {
    //the purpose of this is to switch the canvas matching mode from width to width + height to width to better account for vertical aspect ratio changes when that studio monitor utilizes a different aspect ratio
    public class PCUIDynamicMatchModeCanvasScaler : CanvasScaler
    {
        [SerializeField] private float DefaultMatchValue;
        [SerializeField] private float MatchValueToSet = 0.5f;
        /// <summary>
        /// Below this aspect ratio (minus a 0.01 margin) MatchValueToSet is used; e.g. 16:10 is 1.6
        /// and keeps the default, while 4:3 at 1.33 switches.
        /// </summary>
        [SerializeField] private float MaxRatioWithDefaultMatchValue = 1.6f;

        private int ScreenWidthCached;
        private int ScreenHeightCached;
        /// <summary>
        /// Caches the size at start so Update only recalculates when the resolution actually
        /// changes.
        /// </summary>
        protected override void Awake() {
            ScreenWidthCached = Screen.width;
            ScreenHeightCached = Screen.height;
            base.Awake();
        }

        protected override void OnEnable() {
            // Set before base OnEnable so the first scaling pass already uses the right match
            // value.
            SetMatchValueBasedOnCurrentRatio();
            base.OnEnable();
        }

        protected override void Update() {
            if (ScreenWidthCached == Screen.width && ScreenHeightCached == Screen.height) {
                base.Update();
                return;
            }
            
            ScreenWidthCached = Screen.width;
            ScreenHeightCached = Screen.height;
            SetMatchValueBasedOnCurrentRatio();
            base.Update();
        }

        private void SetMatchValueBasedOnCurrentRatio() {
            var aspectRatio = (float) Screen.width / (float) Screen.height;
            if (MaxRatioWithDefaultMatchValue - aspectRatio > 0.01) {
                m_MatchWidthOrHeight = MatchValueToSet;
            }
            else {
                m_MatchWidthOrHeight = DefaultMatchValue;
            }
        }
    }
}
