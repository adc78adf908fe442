using UnityEngine;

namespace PC.UI {
    //Widget only necessary to fix the issue with incorrect sorting order when in the inspector
    //the sorting was overwritten but the value was not re-saved
    //since the issue is reoccurring and we do not have the exact sources causing the issue for now
    //we put this on the spot at the prefab itself so that there is no need to micromanage prefab instances
    public class PCUICanvasSortingOverrideOnEnableFixer : MonoBehaviour
    {
        [SerializeField] private Canvas Canvas;

        private void OnEnable() {
            // Toggling the flag off and back on forces Unity to reapply the saved override state
            // when enabled.
            var overrideSortingState = Canvas.overrideSorting;
            Canvas.overrideSorting = false;
            Canvas.overrideSorting = overrideSortingState;
        }
    }
}
