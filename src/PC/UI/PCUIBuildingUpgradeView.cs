/*
 * Panel that lists one upgrade button for each unlocked next-level building of a building
 * instance. Setup shows the panel when at least one such target exists and hides it otherwise, and
 * then rebuilds the buttons. Set, the view-model entry point, also subscribes to value changes of
 * each resource the upgrade needs. Refresh reuses pooled buttons by index, creates more from the
 * prefab when needed and hands the unused tail of the pool to Deactivate. A resource change only
 * recomputes interactability, matching buttons to targets by the same enumeration order. OnDisable
 * removes the resource subscriptions.
 */
using PC.ViewModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.Linq;
using VM.MVVM;

namespace PC.UI
{
    public class PCUIBuildingUpgradeView : PCUIView, IView<PCBuildingUpgradeViewModel>
    {
        [SerializeField]
        private RectTransform ButtonsRoot;

        [SerializeField]
        private PCUIBuildingUpgradeButton ButtonPrefab;
        
        /// <summary>
        /// Pool of created buttons. The button at index i shows the i-th unlocked target; buttons
        /// past the current target count are kept in the list.
        /// </summary>
        private List<PCUIBuildingUpgradeButton> Buttons = new List<PCUIBuildingUpgradeButton>();

        /// <summary>
        /// Assigned only in Set, not in Setup. The resource handler and OnDisable both depend on
        /// it.
        /// </summary>
        private PCBuildingInstance ThisBuildingInstance;

        public void Set(PCBuildingUpgradeViewModel viewModel)
        {
            ThisBuildingInstance = viewModel.Model;
            foreach(KeyValuePair<PCResource, int> keyValuePair in ThisBuildingInstance.Building.GetValuesByResourcesNeedForUpgrade())
            {
                // Removing before adding leaves one subscription per resource when Set runs again
                // for the same building.
                keyValuePair.Key.EventNonSerializedValueChanged -= ResourceValueChanged;
                keyValuePair.Key.EventNonSerializedValueChanged += ResourceValueChanged;
            }

            Refresh(ThisBuildingInstance);
        }

        public void Setup(PCBuildingInstance buildingInstance)
        {
            // Any() only checks whether a first target exists.
            if(buildingInstance.Building.GetUnlockedNextLevelBuildings().Any())
            {
                Show();
            }
            else
            {
                Hide();
            }

            // Refresh runs even after Hide, so the buttons always match the given instance.
            Refresh(buildingInstance);
        }
        
        /// <summary>
        /// The resource and value in the tuple are ignored; every change recomputes all buttons.
        /// </summary>
        private void ResourceValueChanged((PCResource, int) resourceValueTuple)
        {
            if(ThisBuildingInstance)
            {
                RefreshButtonsInteractibility(ThisBuildingInstance);
            }
        }

        private void RefreshButtonsInteractibility(PCBuildingInstance buildingInstance)
        {
            if(buildingInstance == null)
            {
                return;
            }

            var useGroupForDepositProduction = buildingInstance.Building.Asset.Data.UseGroupForDepositProduction;
            var isDepositEmptyOrHasEmptyResources = buildingInstance.GetStructureInstance().GetResourceDepositInstance()?.ResourceDepositsCollection.IsEmptyOrHasEmptyResources();

            // Counts as empty only when the building uses group deposit production and a deposit
            // instance exists and reports empty. A missing deposit yields null, so the result is
            // false.
            bool isDepositEmpty = useGroupForDepositProduction && isDepositEmptyOrHasEmptyResources.HasValue && isDepositEmptyOrHasEmptyResources.Value;

            int buttonIndex = 0;

            foreach(PCBuilding nextLevelBuilding in buildingInstance.Building.GetUnlockedNextLevelBuildings())
            {
                // Stops once the targets outnumber the buttons, because only Refresh creates
                // buttons.
                if(buttonIndex >= Buttons.Count)
                {
                    return;
                }

                // A button is enabled only when all five checks pass. The && chain short-circuits,
                // so for example a non-interactable structure skips the upgrade, cohesion and
                // storage-range checks.
                Buttons[buttonIndex].SetInteractable(buildingInstance.IsStructureInteractable && !isDepositEmpty && buildingInstance.CanStartUpgrade() && buildingInstance.CheckUpgradeAreaCohesion(nextLevelBuilding) && buildingInstance.IsInRangeOfAnyStorageBuilding());

                buttonIndex++;
            }
        }

        private void Refresh(PCBuildingInstance buildingInstance)
        {
            if(buildingInstance == null)
            {
                return;
            }

            int buttonIndex = 0;

            var useGroupForDepositProduction = buildingInstance.Building.Asset.Data.UseGroupForDepositProduction;
            var isDepositEmptyOrHasEmptyResources = buildingInstance.GetStructureInstance().GetResourceDepositInstance()?.ResourceDepositsCollection.IsEmptyOrHasEmptyResources();

            bool isDepositEmpty = useGroupForDepositProduction && isDepositEmptyOrHasEmptyResources.HasValue && isDepositEmptyOrHasEmptyResources.Value;

            foreach(PCBuilding nextLevelBuilding in buildingInstance.Building.GetUnlockedNextLevelBuildings())
            {
                PCUIBuildingUpgradeButton pcUIBuildingUpgradeButton;

                if(buttonIndex >= Buttons.Count)
                {
                    // Grows the pool: with 2 pooled buttons and 3 targets, the third pass creates
                    // one button under ButtonsRoot.
                    pcUIBuildingUpgradeButton = Factory.Create(ButtonPrefab, ButtonsRoot);
                    Buttons.Add(pcUIBuildingUpgradeButton);
                }
                else
                {
                    pcUIBuildingUpgradeButton = Buttons[buttonIndex];
                }

                pcUIBuildingUpgradeButton.gameObject.SetActive(true);
                // Passing this view lets the button hide the panel after a click.
                pcUIBuildingUpgradeButton.Setup(buildingInstance, nextLevelBuilding, this);
                pcUIBuildingUpgradeButton.SetInteractable(buildingInstance.IsStructureInteractable && !isDepositEmpty && buildingInstance.CanStartUpgrade() && buildingInstance.CheckUpgradeAreaCohesion(nextLevelBuilding) && buildingInstance.IsInRangeOfAnyStorageBuilding());

                buttonIndex++;
            }

            // Passes the pool together with the number of buttons used in this pass. For example,
            // 4 pooled buttons and 2 targets hands over a count of 2.
            this.Deactivate(Buttons, buttonIndex);
        }
        protected override void OnDisable()
        {
            // Checks ThisBuildingInstance first, because a view that only went through Setup made
            // no resource subscriptions.
            if(ThisBuildingInstance)
            {
                foreach(KeyValuePair<PCResource, int> keyValuePair in ThisBuildingInstance.Building.GetValuesByResourcesNeedForUpgrade())
                {
                    keyValuePair.Key.EventNonSerializedValueChanged -= ResourceValueChanged;
                }
            }

            base.OnDisable();
        }
    }
}
