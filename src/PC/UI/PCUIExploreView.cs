/*
 * Shows the exploration flag panel for the exploration point that the grid selection reports. It
 * hides the panel when the selection is cleared, the point is destroyed or a long-press cancel
 * arrives. Initialize must run first to hook the selection event. Show and Hide add and remove the
 * cancel handler, and UnbindFromEvents drops the subscriptions on Uninstall or destroy.
 */
using PC.PCInput;
using PC.Logistics;
using PC.TerrainGrid;
using PC.ViewModels;
using UnityEngine;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    public class PCUIExploreView : PCUIAnimatedPanelView
    {
        [Inject]
        private IInputManager InputManager;

        [Inject]
        private PCTerrainGridSelectionController GridSelectionController;

        [SerializeField]
        private PCExplorationFlagViewModel ExplorationFlagViewModel;

        /// <summary>
        /// Read through the injected grid controller on each access rather than stored.
        /// </summary>
        private PCExplorationPointsSelectionController ExplorationPointsSelectionController => GridSelectionController.ExplorationPointsSelectionController;

        private PCLogisticExplorationPoint CurrentExplorationPointModel;

        public void Initialize()
        {
            ExplorationPointsSelectionController.NonSerializableEventExplorationPointSelected += TogglePanelAndSetViewModel;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A null or destroyed point, by Unity's object test, hides the panel; otherwise the point
        /// becomes current, its destruction is watched and the view model receives it before the
        /// panel shows.
        /// </summary>
        private void TogglePanelAndSetViewModel(PCLogisticExplorationPoint logisticExplorationPoint)
        {
            if (logisticExplorationPoint) {
                CurrentExplorationPointModel = logisticExplorationPoint;
                CurrentExplorationPointModel.EventDestroyed += HandleExplorationPointDestroyed;
                ((MVVMGenericViewModel<PCLogisticExplorationPoint>)ExplorationFlagViewModel).Set(CurrentExplorationPointModel);
                Show();
            } else {
                Hide();
            }
        }

        /// <summary>
        /// Always detaches from the destroyed point, but hides only when that point is still the
        /// one shown.
        /// </summary>
        private void HandleExplorationPointDestroyed(PCLogisticExplorationPoint explorationPoint)
        {
            explorationPoint.EventDestroyed -= HandleExplorationPointDestroyed;

            if (IsShown && explorationPoint == CurrentExplorationPointModel) {
                Hide();
            }
        }

        public override void Show()
        {
            // Removing before adding keeps a single handler even when Show runs again without a
            // Hide in between.
            InputManager.EventUICancelLongPress -= Hide;
            InputManager.EventUICancelLongPress += Hide;
            base.Show();
        }

        /// <summary>
        /// Detaches from the current point's destruction event before forgetting the point, so a
        /// later destruction no longer reaches this view.
        /// </summary>
        public override void Hide()
        {
            if (CurrentExplorationPointModel) {
                CurrentExplorationPointModel.EventDestroyed -= HandleExplorationPointDestroyed;
            }
            CurrentExplorationPointModel = null;
            InputManager.EventUICancelLongPress -= Hide;
            base.Hide();
        }

        /// <summary>
        /// Runs from both Uninstall and OnDestroy; removing a handler that is not attached has no
        /// effect, so running it twice changes nothing.
        /// </summary>
        public void UnbindFromEvents()
        {
            InputManager.EventUICancelLongPress -= Hide;
            if (ExplorationPointsSelectionController) {
                ExplorationPointsSelectionController.NonSerializableEventExplorationPointSelected -= TogglePanelAndSetViewModel;
            }
            if (CurrentExplorationPointModel) {
                CurrentExplorationPointModel.EventDestroyed -= HandleExplorationPointDestroyed;
            }
        }

        public override void Uninstall()
        {
            UnbindFromEvents();
            base.Uninstall();
        }

        protected override void OnDestroy()
        {
            UnbindFromEvents();
            base.OnDestroy();
        }
    }
}
