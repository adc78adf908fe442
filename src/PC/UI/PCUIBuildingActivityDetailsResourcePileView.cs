/*
 * Shows one label per resource in a building's resource deposit, reusing pooled labels and
 * re-rendering whenever a deposit value changes. Refresh stores the building, subscribes to the
 * deposit collection and fills the labels; the private overload adapts the change event back to
 * Refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.UI
{
    public class PCUIBuildingActivityDetailsResourcePileView : PCUIView
    {
        /// <summary>
        /// When invoked, unsubscribes the deposit event and then sets itself to null.
        /// </summary>
        public Action ClearCallbacks;

        private List<PCUIBasicLabel> Labels = new List<PCUIBasicLabel>();
        private PCBuildingInstance BuildingInstance;

        [SerializeField] private PCUIBasicLabel LabelPrefab;
        public void Refresh(PCBuildingInstance buildingInstance)
        {
            BuildingInstance = buildingInstance;
            
            // The prefab instance itself is the first pooled label, so the first resource is
            // written into it.
            if(!Labels.Contains(LabelPrefab))
                Labels.Add(LabelPrefab);

            if (BuildingInstance.GetStructureInstance().GetResourceDepositInstance() == false)
            {
                Hide();
                return;
            }

            var resourcePile = BuildingInstance.GetStructureInstance().GetResourceDepositInstance().ResourceDepositsCollection;
            // Removing before adding keeps a single subscription however often Refresh runs.
            resourcePile.EventResourceValueChanged -= Refresh;
            resourcePile.EventResourceValueChanged += Refresh;

            ClearCallbacks += () =>
            {
                resourcePile.EventResourceValueChanged -= Refresh;
                ClearCallbacks = null;
            };
            
            // size counts the labels in use; with three resources and only the prefab pooled, two
            // labels are created.
            var size = 0;
            foreach (PCResource resource in resourcePile.ValueByResource.Keys)
            {
                PCUIBasicLabel label;
                if (size >= Labels.Count)
                {
                    label = Factory.Create(LabelPrefab, gameObject.transform);
                    Labels.Add(label);
                }
                else
                {
                    label = Labels[size];
                }
                
                label.SetIcon(resource.Icon);
                label.SetTitle(resource.GetName);
                // Values stay hidden as ??? while the structure's tile is unexplored.
                var valueText = "???";
                if (buildingInstance.GetStructureInstance().Visibility != TerrainGrid.PCTerrainGridTileVisibilityController.Visibility.Unexplored)
                    valueText = resourcePile.ValueByResource[resource].ToString();
                
                label.SetValue(valueText);
                
                label.gameObject.SetActive(true);
                
                size++;
            }

            Deactivate(Labels, size);
        }

        /// <summary>
        /// Matches the change event's signature, ignores its arguments and rebuilds the whole list
        /// for the stored building.
        /// </summary>
        private void Refresh(PCResource resource, int valueChange)
        {
            Refresh(BuildingInstance);
        }
    }
}
