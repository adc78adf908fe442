/*
 * Animated panel for a selected pier transport instance. Initialize subscribes to the grid
 * selection controller's selected and deselected events and deactivates the panel. Selecting a
 * non-null instance binds its transfer module to the view model and shows the panel. A null
 * selection, a deselection, a long-press UI cancel or removal of the bound transfer hides it. Show
 * and Hide keep at most one cancel subscription, and Hide releases the transfer subscription.
 * Uninstall and OnDestroy remove the selection handlers.
 */
using UnityEngine;
using Zenject;
using PC.ViewModels;
using PC.TerrainGrid;
using PC.PCInput;
using VM.MVVM;

namespace PC.UI
{
    public class PCUIPierTransportInstanceView : PCUIAnimatedPanelView
    {
        [Inject]
        private IInputManager InputManager;

        [Inject]
        private PCTerrainGridSelectionController GridSelectionController;

        [SerializeField]
        private PCPierTransferInstanceViewModel PierTransferInstanceViewModel;

        /// <summary>
        /// Transfer module currently bound to the view model. Hide clears it.
        /// </summary>
        private PCBuildingFunctionModulePierHandlerTransfer CurrentPierHandlerTransferModel;

        public void Initialize()
        {
            GridSelectionController.EventPierTransportInstanceSelected += TogglePanelAndSetViewModel;
            GridSelectionController.EventPierTransportInstanceDeselected += Hide;

            gameObject.SetActive(false);
        }

        private void TogglePanelAndSetViewModel(PCPierTransportInstance pierTransportInstance)
        {
            if(pierTransportInstance)
            {
                CurrentPierHandlerTransferModel = pierTransportInstance.ProvideTransfer;
                // Subscribing here lets removal of this transfer close the panel while it is
                // shown.
                CurrentPierHandlerTransferModel.EventNonSerializedTransferRemoved += HandlePierTransferInstanceDestroyed;
                PierTransferInstanceViewModel.Set(CurrentPierHandlerTransferModel);
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void HandlePierTransferInstanceDestroyed(PCBuildingFunctionModulePierHandlerTransfer pierHandler)
        {
            // Unsubscribes from whichever module raised the event, but hides only when that module
            // is the one currently shown.
            pierHandler.EventNonSerializedTransferRemoved -= HandlePierTransferInstanceDestroyed;

            if(IsShown && pierHandler == CurrentPierHandlerTransferModel)
            {
                Hide();
            }
        }

        public override void Show()
        {
            // Removing before adding keeps one cancel subscription across repeated Show calls.
            InputManager.EventUICancelLongPress -= Hide;
            InputManager.EventUICancelLongPress += Hide;

            base.Show();
        }

        public override void Hide()
        {
            // Skipped when no transfer is bound, for example when Hide is raised by a deselection
            // after an earlier Hide.
            if(CurrentPierHandlerTransferModel)
            {
                CurrentPierHandlerTransferModel.EventNonSerializedTransferRemoved -= HandlePierTransferInstanceDestroyed;
            }

            CurrentPierHandlerTransferModel = null;

            // Show adds this handler again the next time the panel opens.
            InputManager.EventUICancelLongPress -= Hide;

            base.Hide();
        }

        public void UnbindFromEvents()
        {
            if(GridSelectionController)
            {
                GridSelectionController.EventPierTransportInstanceSelected -= TogglePanelAndSetViewModel;
                GridSelectionController.EventPierTransportInstanceDeselected -= Hide;
            }
        }

        public override void Uninstall()
        {
            UnbindFromEvents();

            // Guards against a manager that was never injected.
            if(InputManager != null)
            {
                InputManager.EventUICancelLongPress -= Hide;
            }

            GridSelectionController = null;
            PierTransferInstanceViewModel = null;
            CurrentPierHandlerTransferModel = null;

            base.Uninstall();
        }

        protected override void OnDestroy()
        {
            // Removing a handler that is not subscribed does nothing, so running this after
            // Uninstall has no effect.
            UnbindFromEvents();

            base.OnDestroy();
        }
    }
}
