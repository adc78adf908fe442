/*
 * Casts rays from the RTS camera through each configured viewport point and keeps, per ray, the
 * nearest hit, but only when that hit's layer is also in HitLayerMask. Raycasts run once in Start,
 * then in Update only while the game is running and the camera transform reports a change. Each
 * pass rebuilds Hits from scratch. It raises EventHitsChanged when the new list has entries or the
 * previous one had.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PCUI.Raycasts
{
    public class PCViewportRaycaster : SerializedMonoBehaviour
    {
        public event Action EventHitsChanged;

        [field: SerializeField] public float MaxDistance { get; private set; } = 10.0f;
        [SerializeField] private LayerMask LayerMask;
        [SerializeField] private LayerMask HitLayerMask;

        [SerializeField] private List<Vector2> RaycastPoints = new List<Vector2>();
        public List<RaycastHit> Hits { get; private set; } = new List<RaycastHit>();
        public int HitsCount => Hits.Count;
        /// <summary>
        /// Shared buffer for RaycastNonAlloc, sized 16, so a ray through more colliders reports at
        /// most 16 of them and the nearest is picked among those.
        /// </summary>
        private RaycastHit[] HitsArray = new RaycastHit[16];

        private void Start()
        {
            ExecuteRaycasts();
        }

        private void Update()
        {
            if (!PC.PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
            {
                return;
            }

            if (!PC.WorldView.RTS_Camera.Instance.transform.hasChanged)
            {
                return;
            }

            ExecuteRaycasts();
        }

        private void ExecuteRaycasts()
        {
            // Captured before the clear so that a pass which empties the list still notifies
            // listeners of the change.
            bool hadAnyHit = HitsCount > 0;

            Hits.Clear();

            foreach (Vector2 point in RaycastPoints)
            {
                int hitsCount =
                    Physics.RaycastNonAlloc(PC.WorldView.RTS_Camera.Instance.GetThisCamera.ViewportPointToRay(point), HitsArray, MaxDistance, LayerMask);
                if (hitsCount > 0)
                {
                    // RaycastNonAlloc does not return hits sorted by distance, so the nearest one
                    // is found with a linear scan over the filled part of the buffer.
                    int closestHitId = 0;
                    float minDistance = float.MaxValue;
                    for (int i = 0; i < hitsCount; i++)
                    {
                        RaycastHit hit = HitsArray[i];
                        if (hit.distance < minDistance)
                        {
                            minDistance = hit.distance;
                            closestHitId = i;
                        }
                    }

                    RaycastHit closestHit = HitsArray[closestHitId];
                    // Only the nearest LayerMask hit is tested, so a closer object on a layer
                    // outside HitLayerMask hides farther matches on that ray; e.g. layer 8 gives
                    // bit 1 << 8 = 256, which must be set in HitLayerMask.
                    if (((1 << closestHit.transform.gameObject.layer) & HitLayerMask) != 0)
                    {
                        this.Hits.Add(closestHit);
                    }
                }
            }

            // Non-short-circuit OR: the event fires when hits exist now or existed before, and
            // stays silent only when the list was empty and still is.
            if (HitsCount > 0 | hadAnyHit)
            {
                EventHitsChanged?.Invoke();
            }
        }
    }
}
