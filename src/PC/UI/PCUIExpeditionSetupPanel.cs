/*
 * Holds the expedition slot the panel was opened for and cancels that slot's expedition whenever
 * the panel is closed through Hide. HideWindow calls the base Hide directly, so it closes the
 * panel and keeps the expedition.
 */
using PC.ViewModels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using DG.Tweening;

namespace PC.UI
{
    public class PCUIExpeditionSetupPanel : PCUIViewExpanded
    {
        [SerializeField] private Transform ScavengerCampPhantomTransform;
        private PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot Slot;

        public override void Uninstall()
        {
            Slot = null;
            base.Uninstall();
        }

        public void RegisterToExpeditionClick(PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot slot)
        {
            Slot = slot;
            Show();
        }

        public void HideWindow()
        {
            base.Hide();
        }

        public override void Hide()
        {
            CancelExpedition();
            HideWindow();
        }

        public void CancelExpedition()
        {
            // Slot is cleared after cancelling, so closing the panel again cancels nothing.
            if (!Slot)
            {
                return;
            }
            Slot.CancelExpedition();
            Slot = null;
        }
    }
}
