/*
 * Shows or hides a category highlight by following a perk view model. On enable it applies the
 * current lock state if the view model is already set, then subscribes to its change event. On
 * disable it unsubscribes.
 */
using PC.ViewModels;
using UnityEngine;

namespace PC.UI
{
    public class PCUITechTreeCategoryActivatorVisualisation : MonoBehaviour
    {
        public PCTechTreePerkViewModel TechTreePerkViewModel;

        public CanvasGroup ActiveCategoryVisualizationObject;

        void OnEnable()
        {
            if (!TechTreePerkViewModel)
            {
                return;
            }

            if (TechTreePerkViewModel.IsSet)
                CheckAndActivateCategoryVisualization();

            TechTreePerkViewModel.EventViewModelChanged += CheckAndActivateCategoryVisualization;
        }

        void OnDisable()
        {
            if (TechTreePerkViewModel)
            {
                TechTreePerkViewModel.EventViewModelChanged -= CheckAndActivateCategoryVisualization;
            }
        }

        void CheckAndActivateCategoryVisualization()
        {
            if (TechTreePerkViewModel)
            {
                // Only the CanvasGroup component is toggled, and it is enabled while the perk is
                // locked.
                ActiveCategoryVisualizationObject.enabled = TechTreePerkViewModel.IsLocked;
            }
        }
    }
}
