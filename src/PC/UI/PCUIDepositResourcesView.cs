/*
 * Fills a list of resource entries, one per resource in a deposit, each labelled with the
 * deposit's amount. Setup stores the deposit first, because the callback reads it, then hands the
 * deposit's resource keys, the prefab, the root and the entry list to GameObjectPopulate with
 * SetupProductionResource as the per-entry callback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PC.UI
{
    public class PCUIDepositResourcesView : PCUIView
    {
        [SerializeField] private PCUIProductionResource ProductionResourcePrefab;
        [SerializeField] private RectTransform ProductionResourceRoot;
        private List<PCUIProductionResource> ProductionResources = new List<PCUIProductionResource>();
        PCResourceDepositInstance ResourceDeposit;

        public void Setup(PCResourceDepositInstance resourceDeposit)
        {
            ResourceDeposit = resourceDeposit;
            this.GameObjectPopulate<PCUIProductionResource, PCResource>(
                ProductionResourcePrefab,
                ProductionResourceRoot,
                ResourceDeposit.ResourceDepositsCollection.ValueByResource.Keys,
                ProductionResources,
                SetupProductionResource
            );
        }
        
        private void SetupProductionResource(PCUIProductionResource resourceView, PCResource resource)
        {
            // An amount of -1 is shown as ∞, and any other value, such as 40, is printed as "40".
            string amount = ResourceDeposit.ResourceDepositsCollection.ValueByResource[resource] == -1 ?
                "∞" :
                ResourceDeposit.ResourceDepositsCollection.ValueByResource[resource].ToString();
            resourceView.SetResource(resource, amount);
        }
    }
}
