/*
 * Shows how many of a structure's usage slots are in use, as "active / total". Setup takes the
 * slots module from the provider, draws the text at once, and then subscribes to the module's user
 * add and remove events. The overloaded Refresh methods adapt those events' signatures to the
 * parameterless redraw. Setup does not detach from a module bound earlier, so
 * UnbindFromSlotsModule has to be called before rebinding to another provider.
 */
using PC.Citizens;
using TMPro;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIStructureUsageSlotsView : PCUIView
    {
        #region Inspector Fields

        [SerializeField]
        private TextMeshProUGUI Header;

        [SerializeField]
        private TextMeshProUGUI Value;

        #endregion

        #region Private Fields

        private PCStructureContentUsageSlots SlotsModule;

        #endregion

        #region Public Methods

        public void Setup(IPCUsageSlotsProvider provider)
        {
            SlotsModule = provider.GetUsageSlots();

            // Drawing before subscribing shows the current counts straight away rather than
            // waiting for the first event.
            Refresh();
            BindToSlotsModule();
        }

        #endregion

        #region Private Methods

        private void BindToSlotsModule()
        {
            SlotsModule.EventNonSerializedAllUsersRemoved+= Refresh;
            SlotsModule.EventUserAddedAsActive       += Refresh;
            SlotsModule.EventNonSerializedUserAddedAsIncoming           += Refresh;
            SlotsModule.EventUserRemoved             += Refresh;
        }
        
        /// <summary>
        /// Detaches the same four handlers that BindToSlotsModule attached; SlotsModule must
        /// already be set.
        /// </summary>
        public void UnbindFromSlotsModule()
        {
            SlotsModule.EventNonSerializedAllUsersRemoved-= Refresh;
            SlotsModule.EventUserAddedAsActive       -= Refresh;
            SlotsModule.EventNonSerializedUserAddedAsIncoming           -= Refresh;
            SlotsModule.EventUserRemoved             -= Refresh;
        }

        private void Refresh()
        {
            // For example, 2 active users in a module with 5 slots shows "2 / 5".
            Value.text = $"{SlotsModule.ActiveUsers.Count} / {SlotsModule.SlotsCount}";
        }

        /// <summary>
        /// This overload and the next exist only to match the event signatures; their arguments are
        /// ignored.
        /// </summary>
        private void Refresh(PCStructureContentUsageSlots a)
        {
            Refresh();
        }

        private void Refresh(PCStructureContentUsageSlots a, PCCitizen _)
        {
            Refresh();
        }

        #endregion
    }
}
