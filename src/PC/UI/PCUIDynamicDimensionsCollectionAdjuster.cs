/*
 * Each time a listed listener reports a RectTransform dimension change, it measures the horizontal
 * gap between two margin rects. It publishes that gap plus AdditionalOffset through
 * EventCurrentSizeChanged. The listeners are subscribed in Awake and removed in OnDestroy, and
 * UnbindFromEvents can also be called to remove them early.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PC.UI {
    public class PCUIDynamicDimensionsCollectionAdjuster : MonoBehaviour {
        
        [SerializeField] private List<PCUIOnRectTransformDimensionChangedListener> RtListForBindDimensionsChangedEvent = new List<PCUIOnRectTransformDimensionChangedListener>();

        [SerializeField] private RectTransform RightMarginRectTransform;
        [SerializeField] private RectTransform LeftMarginRectTransform;

        [SerializeField] private float AdditionalOffset;

        public UnityEvent<float> EventCurrentSizeChanged;

        public void Awake() {
            foreach (var rt in RtListForBindDimensionsChangedEvent) {
                rt.EventRectTransformDimensionsChanged.AddListener(CalculateCurrentSize);
            }
        }

        public void CalculateCurrentSize() {
            //using this formula instead of the one from the subscribing canvases because those are not synchronized and give wrong results 90% of the time
            var totalSize = (RightMarginRectTransform.position.x / RightMarginRectTransform.lossyScale.x - RightMarginRectTransform.pivot.x * RightMarginRectTransform.rect.width) -
                            (LeftMarginRectTransform.position.x / LeftMarginRectTransform.lossyScale.x + (1f - LeftMarginRectTransform.pivot.x) * LeftMarginRectTransform.rect.width);
            // The right margin's left edge is its x divided by lossy scale, minus pivot times
            // width. The left margin's right edge is its x divided by lossy scale, plus (1 −
            // pivot) times width. With scale 1, pivot 0.5 and width 100, a right margin at x 500
            // gives 450 and a left margin at x 100 gives 150. That makes a size of 300 before the
            // offset is added.
            EventCurrentSizeChanged?.Invoke(totalSize + AdditionalOffset);
        }

        public void UnbindFromEvents() {
            foreach (var rt in RtListForBindDimensionsChangedEvent) {
                rt.EventRectTransformDimensionsChanged.RemoveListener(CalculateCurrentSize);
            }
        }

        private void OnDestroy() {
            UnbindFromEvents();
        }
    }
}
