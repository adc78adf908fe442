/*
 * Shows a citizen's activity label and one icon label for each active status. Set removes the
 * subscriptions of the previous citizen, rebuilds both displays and then subscribes again. It
 * listens to status added and removed events, to the workplace usage-slot events when the citizen
 * has a workplace, and to the start and completion of the current position order when one exists.
 * Status events rebuild the icons, and workplace and position events refresh the activity label.
 * RemoveCallbacks follows the same conditions as AddCallbacks, so it detaches from whichever
 * workplace and order the citizen has when it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using PC.Laws;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Positions;
using PC.TerrainGrid;

namespace PC.UI
{
    public class PCUICitizenViewCitizenActionInfo : PCUIView
    {
        [SerializeField]
        private PCUIBasicLabel ActionInfoLabel;

        [SerializeField]
        private PCUIBasicLabel StatusElementPrefab;
        /// <summary>
        /// The serialized prefab label itself becomes the first slot of this pool. Clones are
        /// created next to it under the same parent.
        /// </summary>
        List<PCUIBasicLabel> StatusElements = new List<PCUIBasicLabel>();

        PCCitizen Citizen;

        public void Set(PCCitizen citizen)
        {
            RemoveCallbacks();

            Citizen = citizen;

            RefreshActivityInfo();
            RefrehsStatuses();

            AddCallbacks();
        }
        private void RefrehsStatuses()
        {
            IReadOnlyCollection<PCCitizenStatusInstance> activeStatusesForShifts = Citizen.StatusManager.ActiveStatusesFilteredByTiersAvailability;

            // Adds the prefab label to the pool on the first call only.
            if(!StatusElements.Contains(StatusElementPrefab))
            {
                StatusElements.Add(StatusElementPrefab);
            }

            // The whole container is hidden when there are no statuses. For example, zero statuses
            // hides the row, while one status shows it with only the first slot active.
            StatusElementPrefab.transform.parent.gameObject.SetActive(activeStatusesForShifts.Count > 0);

            int statusIndex = 0;

            foreach(PCCitizenStatusInstance activeStatusForShift in activeStatusesForShifts)
            {
                PCUIBasicLabel element;

                // Grows the pool when there are more statuses than labels.
                if(statusIndex >= StatusElements.Count)
                {
                    element = Factory.Create(StatusElementPrefab, StatusElementPrefab.transform.parent);
                    StatusElements.Add(element);
                }
                else
                {
                    element = StatusElements[statusIndex];
                }

                // Each label shows the status category icon and uses the localized status name as
                // its tooltip.
                element.SetIcon(activeStatusForShift.CategoryAsset.GetIcon);
                string tooltip = activeStatusForShift.LocalizedName;
                element.FixedTooltip.SetText(tooltip);
                element.gameObject.SetActive(true);

                statusIndex++;
            }

            // Passes the pool together with the number of labels used in this pass.
            this.Deactivate(StatusElements, statusIndex);
        }

        private void RefreshActivityInfo()
        {
            string actionInfo = "";
            string actionInfoTooltip = "";

            ActionInfoLabel.Set(actionInfo, actionInfoTooltip);
        }

        private void AddCallbacks()
        {
            // With no citizen, no subscriptions are made.
            if(Citizen)
            {
                Citizen.StatusManager.EventStatusAdded += OnEventStatusChangedAction;
                Citizen.StatusManager.EventStatusRemoved += OnEventStatusChangedAction;

                // Workplace events are subscribed only when HasAnyWorkplace is true, and
                // RemoveCallbacks checks the same flag.
                if(Citizen.HasAnyWorkplace)
                {
                    Citizen.Workplace.GetUsageSlots().EventUserAddedAsActive += OnWorkplaceusageSlotsAction;
                    Citizen.Workplace.GetUsageSlots().EventNonSerializedUserAddedAsIncoming += OnWorkplaceusageSlotsAction;
                    Citizen.Workplace.GetUsageSlots().EventUserRemoved += OnWorkplaceusageSlotsAction;
                }

                // Both the position command and its order must exist before their events are
                // subscribed.
                if(Citizen.PositionManager.PositionChangeCommand && Citizen.PositionManager.PositionChangeCommand.Order)
                {
                    Citizen.PositionManager.PositionChangeCommand.Order.EventStarted += OnPositionOrderStartCommand;
                    Citizen.PositionManager.PositionChangeCommand.Order.EventCompleted += OnPositionOrderCompletedCommand;
                }
            }
        }

        /// <summary>
        /// Public so that the citizen panel can detach this subview when it switches citizens or
        /// resets.
        /// </summary>
        public void RemoveCallbacks()
        {
            if(Citizen)
            {
                Citizen.StatusManager.EventStatusAdded -= OnEventStatusChangedAction;
                Citizen.StatusManager.EventStatusRemoved -= OnEventStatusChangedAction;

                if(Citizen.HasAnyWorkplace)
                {
                    Citizen.Workplace.GetUsageSlots().EventUserAddedAsActive -= OnWorkplaceusageSlotsAction;
                    Citizen.Workplace.GetUsageSlots().EventNonSerializedUserAddedAsIncoming -= OnWorkplaceusageSlotsAction;
                    Citizen.Workplace.GetUsageSlots().EventUserRemoved -= OnWorkplaceusageSlotsAction;
                }

                if(Citizen.PositionManager.PositionChangeCommand && Citizen.PositionManager.PositionChangeCommand.Order)
                {
                    Citizen.PositionManager.PositionChangeCommand.Order.EventStarted -= OnPositionOrderStartCommand;
                    Citizen.PositionManager.PositionChangeCommand.Order.EventCompleted -= OnPositionOrderCompletedCommand;
                }
            }
        }

        private void OnPositionOrderStartCommand()
        {
            RefreshActivityInfo();
        }

        /// <summary>
        /// The order argument is ignored; any completion refreshes the label.
        /// </summary>
        private void OnPositionOrderCompletedCommand(PCAbstractPositionChangeOrder a)
        {
            RefreshActivityInfo();
        }

        private void OnWorkplaceusageSlotsAction(PCStructureContentUsageSlots a, PCCitizen _2)
        {
            RefreshActivityInfo();
        }

        private void OnEventStatusChangedAction(PCCitizenStatusManager a, PCCitizenStatusInstance _2)
        {
            RefrehsStatuses();
        }
    }
}
