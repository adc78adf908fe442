/*
 * Window that opens whenever an expedition returns. Initialize subscribes to the returned event of
 * every slot on each expedition handler that exists now. It then follows handler addition and
 * removal to keep those slot subscriptions current. A return copies its model into
 * ExpeditionReturnViewModel and shows the window. Showing hides the other windows except the
 * expedition type, hides the default tooltip and lets the flags controller add its
 * expedition-return flag if allowed. Uninstall removes the handler hooks and clears every injected
 * reference.
 */
using PC.GameEvents;
using PC.ViewModels;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIExpeditionReturnView : PCUIViewExpanded
    {
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private PCGameEventsFlagsController FlagsController;
        [Inject(Id = EViewType.Clusters)] private LazyInject<IView> DistrictsView;
        [SerializeField] [Inject] private IUIController UIController;

        [SerializeField] public PCExpeditionReturnViewModel ExpeditionReturnViewModel;

        public void Initialize()
        {
            BindToAlreadyCreatedExpeditionHandlers();
            // Removing each handler before adding it means calling Initialize again does not
            // double the handler add and remove hooks.
            BuildingManager.GetState().CreatedStructures.EventNonSerializedExpeditionHandlerAdded -= BindToExpeditionHandlersSlot;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedExpeditionHandlerAdded += BindToExpeditionHandlersSlot;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedExpeditionHandlerRemoved -= UnbindToExpeditionHandlersSlot;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedExpeditionHandlerRemoved += UnbindToExpeditionHandlersSlot;
        }

        public override void Uninstall()
        {
            if (BuildingManager != null && BuildingManager.GetState() != null && BuildingManager.GetState().CreatedStructures != null)
            {
                // Only the handler add and remove hooks are dropped here; slot subscriptions that
                // were already made stay in place.
                BuildingManager.GetState().CreatedStructures.EventNonSerializedExpeditionHandlerAdded -= BindToExpeditionHandlersSlot;
                BuildingManager.GetState().CreatedStructures.EventNonSerializedExpeditionHandlerRemoved -= UnbindToExpeditionHandlersSlot;
            }

            BuildingManager = default;
            FlagsController = default;
            ExpeditionReturnViewModel = default;
            DistrictsView = default;
            UIController = default;
            base.Uninstall();
        }

        public override void Show()
        {
            // Other windows are hidden before the base Show runs, and the default tooltip is
            // hidden after it.
            UIController.HideWindows(IUIController.EWindowTypeToNotHide.Expedition);
            base.Show();
            UIController.HideDefaultTooltip();
            FlagsController.AddExpeditionReturnFlagIfAllowed();
        }

        private void BindToAlreadyCreatedExpeditionHandlers()
        {
            foreach (var expeditionHandler in BuildingManager.GetState().CreatedStructures.ExpeditionHandlersInstances)
            {
                BindToExpeditionHandlersSlot(expeditionHandler);
            }
        }

        private void BindToExpeditionHandlersSlot(PCBuildingFunctionModuleExpeditionHandler expeditionHandler)
        {
            // Binds the slots the handler has at the moment it is added, or when Initialize runs.
            foreach (var slot in expeditionHandler.ExpeditionSlots)
            {
                slot.EventNonSerializedExpeditionReturned += SetExpeditionReturnViewModel;
            }
        }

        private void UnbindToExpeditionHandlersSlot(PCBuildingFunctionModuleExpeditionHandler expeditionHandler)
        {
            foreach (var slot in expeditionHandler.ExpeditionSlots)
            {
                slot.EventNonSerializedExpeditionReturned -= SetExpeditionReturnViewModel;
            }
        }

        public void SetExpeditionReturnViewModel(PCExpeditionReturnModel expeditionReturnModel)
        {
            // The view model is filled before Show so the window opens with the returned
            // expedition's data.
            ExpeditionReturnViewModel.Set(expeditionReturnModel);
            Show();
        }

        public void ShowDistrictsView()
        {
            // The view is resolved through Zenject's LazyInject on first access, then shown.
            DistrictsView.Value.Show();
        }

        public override void Hide()
        {
            // Token execution state is cleared on every hide, before the base hide runs.
            ExpeditionReturnViewModel.TokensController.ClearTokenExecutionState();
            base.Hide();
        }
    }
}
