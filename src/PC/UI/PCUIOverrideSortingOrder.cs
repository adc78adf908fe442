/*
 * Raises a Canvas's sorting order by a fixed amount while a toggle is on and restores it when the
 * toggle is off. The original order is captured in Awake. A toggle call that arrives before Awake
 * is recorded and replayed in Start.
 */
namespace PC.UI
{
    using UnityEngine;

    public class PCUIOverrideSortingOrder : MonoBehaviour
    {
        [SerializeField]
        private Canvas CanvasToOverrideSorting;

        [SerializeField]
        private int SortingOrderToAdd = 1;

        private bool CanvasChecked;
        private bool ToggleActivatedDuringAwake;
        private int OriginalSortingOrder;

        // Methods Unity

        private void Awake()
        {
            // Every later change is calculated from this captured value, so repeated overrides do
            // not stack: with an original of 3 and an addition of 1, each call gives 4.
            OriginalSortingOrder = CanvasToOverrideSorting.sortingOrder;

            CanvasChecked = true;
        }

        private void Start()
        {
            if (ToggleActivatedDuringAwake)
            {
                HandleToggleFunction(true);
                ToggleActivatedDuringAwake = false;
            }
        }

        // Shared and private methods

        public void OverrideSortingOrderAdditive(int orderDifference)
        {
            CanvasToOverrideSorting.overrideSorting = true;
            CanvasToOverrideSorting.sortingOrder = OriginalSortingOrder + orderDifference;
        }

        public void ResetCanvasSortingOrder()
        {
            CanvasToOverrideSorting.sortingOrder = OriginalSortingOrder;
            CanvasToOverrideSorting.overrideSorting = false;
        }

        public void HandleToggleFunction(bool active)
        {
            // A call before Awake has no captured original order yet. The call is only flagged
            // here, and Start applies the override with true.
            if (!CanvasChecked)
            {
                //** Canvas runtime is not finished yet, better wait for Start()
                ToggleActivatedDuringAwake = true;
                return;
            }

            if (active)
            {
                OverrideSortingOrderAdditive(SortingOrderToAdd);
            }
            else
            {
                ResetCanvasSortingOrder();
            }
        }
    }
}
