namespace PC.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// This script provides a delayed enable of a any of the inner components of the parent layout element without lagging the platform to heavily.
    /// It can be usefull for layouts that contains a lot of child items that should be rendered at once at the player's request.
    /// Default activation rate is 5 items for one rendered frame.
    /// </summary>
    public class PCUILayoutElementsDelayedEnable : MonoBehaviour
    {
        /// <summary>
        /// How much items to enable in the collection in one frame.
        /// </summary>
        [SerializeField]
        private int ChunkToEnableInOneFrameCount = 5;

        /// <summary>
        /// Event is generated after the rendering of the collection was disabled.
        /// </summary>
        [SerializeField]
        private UnityEvent EventCollectionDisabled;

        /// <summary>
        /// Event is generated after rendering of all the items finished.
        /// </summary>
        [SerializeField]
        private UnityEvent EventAllItemsActive;

        /// <summary>
        /// Only the direct children of this transform are revealed in chunks; grandchildren are not
        /// touched.
        /// </summary>
        [SerializeField]
        private Transform CollectionElementsContainer;

        /// <summary>
        /// List of inner container children components to disable/enable.
        /// </summary>
        private List<Transform> Collection = new List<Transform>();

        /// <summary>
        /// Every child is hidden first, then the children are shown again in chunks. Calling this
        /// again while a run is in progress starts a second coroutine in parallel.
        /// </summary>
        public void StartCollectionEnablincProcedure()
        {
            Collection.Clear();
            foreach (var elementContainer in CollectionElementsContainer)
            {
                ((Transform)elementContainer).gameObject.SetActive(false);
                Collection.Add((Transform)elementContainer);
            }

            EventCollectionDisabled?.Invoke();

            StartCoroutine(EnablePartOfCollection());
        }

        private IEnumerator EnablePartOfCollection()
        {
            // Integer division plus the inclusive loop gives one extra pass. Example: 12 items
            // with chunk 5 give steps 0, 1, 2, revealing 5, 5 and 2. With 10 items the last pass
            // reveals nothing but still waits a frame. A chunk size of 0 throws here.
            var stepsToAdd = Collection.Count / ChunkToEnableInOneFrameCount;
            for (var i = 0; i <= stepsToAdd; i++)
            {
                var tempIndex = i * ChunkToEnableInOneFrameCount;
                for (var j = tempIndex; j < tempIndex + ChunkToEnableInOneFrameCount; j++)
                {
                    if (j < Collection.Count)
                    {
                        Collection[j].gameObject.SetActive(true);
                    }
                }

                // One frame passes between chunks, which spreads the activation cost over several
                // frames.
                yield return null;
            }

            // Raised only after the final pass, one frame after the last item was shown.
            EventAllItemsActive?.Invoke();
        }
    }
}
