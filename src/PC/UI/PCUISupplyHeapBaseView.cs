/*
 * Shows a column of resource labels, one per entry, as amount against capacity, with optional
 * price-check flagging. Setup builds or reuses pooled labels from ViewArg entries and stores the
 * flags and building that later refreshes read. RefreshHeapLabels and RefreshSuppliesLabels feed
 * parallel lists of amounts, capacities, IDs and in-flight amounts into RefreshLabels, which only
 * updates labels that Setup already made. A zero-amount row is hidden when DeactivateIfEmpty is
 * set, or when a building is given that does not deal in that resource.
 */
using System;
using System.Collections.Generic;
using PC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    public class PCUISupplyHeapBaseView : PCUIView
    {
        [field: SerializeField]
        public PCBuildingInstance BuildingInstance { get; private set; }
        
        [Inject] protected PCUILabelStatesVisualDefinition StateVisualDefinition;

        [Inject] protected PCResourceManager ResourceManager; 

        [Inject] private PCPriceCheckEvent PriceCheckEvent;

        /// <summary>
        /// When set, zero-amount rows are hidden and the whole view turns off if no row is left;
        /// Setup overwrites it from its argument.
        /// </summary>
        [SerializeField] private bool DeactivateIfEmpty;

        [SerializeField] private TextMeshProUGUI Header;
        [SerializeField] private RectTransform PrefabsRoot;
        [SerializeField] private PCUIResourceRequestStateLabel LabelPrefab;

        protected List<PCUIResourceRequestStateLabel> Labels = new List<PCUIResourceRequestStateLabel>();

        /// <summary>
        /// In-flight amount per entry, index-aligned with the lists passed to RefreshLabels.
        /// </summary>
        private List<int> ExecutingAmounts = new List<int>();

        private bool CheckPrice = false;
        public void Setup(
            List<ViewArg> args, 
            bool deactivateIfEmpty,
            PCBuildingInstance buildingInstance = null,
            bool checkPrice = false)
        {
            CheckPrice = checkPrice;
            DeactivateIfEmpty = deactivateIfEmpty;
            BuildingInstance = buildingInstance;
            // An empty argument list hides the whole view and leaves the labels untouched.
            if (args.Count == 0)
            {
                gameObject.SetActive(false);

                return;
            }
            else
            {
                gameObject.SetActive(true);
            }

            // The template is hidden only when it has a parent transform.
            if (LabelPrefab.gameObject.activeSelf && LabelPrefab.transform.parent != null)
            {
                LabelPrefab.gameObject.SetActive(false);
            }

            int index = 0;
            int addedElements = 0;
            
            PCResourceSet resourceSet = BuildingInstance?.Building.GetFunction().Resources;
            
            foreach (ViewArg viewArg in args)
            {
                PCUIResourceRequestStateLabel label;

                if (index >= Labels.Count)
                {
                    label = Instantiate(LabelPrefab, PrefabsRoot);
                    Labels.Add(label);
                }
                else
                {
                    label = Labels[index];
                }

                // Checks against the building function's resources; with no building the set is
                // null and the result is false.
                bool containsResource = resourceSet != null && resourceSet.ContainsResource(viewArg.ResourceID);
                
                // With DeactivateIfEmpty off and a building set, a zero amount of a resource the
                // function lists keeps its row, and a zero amount of one it does not list hides
                // it.
                if (DeactivateIfEmpty && viewArg.ResourceAmount == 0)
                {
                    Labels[index].gameObject.SetActive(false);
                    index++;
                    continue;
                }
                else if (!DeactivateIfEmpty && viewArg.ResourceAmount == 0 && BuildingInstance && !containsResource)
                {
                    Labels[index].gameObject.SetActive(false);
                    index++;
                    continue;
                }

                label.gameObject.SetActive(true);

                label.SetTitle(viewArg.ResourceName);

                label.SetValue(
                    viewArg.ResourceAmount.ToCapacityString(viewArg.ResourceCapacity),
                    false);
                
                label.SetIcon(viewArg.ResourceIcon);

                CheckHeapAmount(viewArg.ResourceCapacity, viewArg.ResourceAmount, viewArg.ResourceID, label,
                    viewArg.ExecutedAmount);
                
                addedElements++;
                
                index++;
            }

            // index counts every entry, shown or hidden, so only labels left over from a longer
            // earlier list fall past it.
            this.Deactivate(Labels, index);

            if (DeactivateIfEmpty && addedElements == 0)
            {
                gameObject.SetActive(false);
            }
        }

        public void RefreshHeapLabels(PCResourceHeapManager heapManager)
        {
            // Heaps carry no in-flight amount, so each gets 0; supplies below use their own
            // executing amount.
            ExecutingAmounts.Clear();
            foreach (PCResourceHeap heap in heapManager.Heaps)
            {
                ExecutingAmounts.Add(0);
            }
            RefreshLabels(heapManager.GetAllHeapsAmounts(), heapManager.GetAllHeapsCapacities(), heapManager.GetAllHeapsIDs());
        }

        public void RefreshSuppliesLabels(PCResourceSupplyManager supplyManager)
        {
            ExecutingAmounts.Clear();
            foreach (PCResourceSupply supply in supplyManager.Supplies)
            {
                ExecutingAmounts.Add(supply.CalculateExecutingAmount());
            }
            RefreshLabels(supplyManager.GetAllSuppliesAmounts(), supplyManager.GetAllSuppliesCapacities(), supplyManager.GetAllSuppliesIDs());
        }

        private void RefreshLabels(List<int> resourceAmounts, List<int> resourceCapacities, List<string> resourcesIDs)
        {
            // Skipped while the view is inactive in the hierarchy, for example after Setup turned
            // it off.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            int index = 0;
            int addedLabels = 0;

            PCBuildingFunctionResourceProduction productionFunction =
                BuildingInstance?.ActiveFunction as PCBuildingFunctionResourceProduction;

            // Refreshes test against the production function's potential products rather than the
            // resource set that Setup used.
            PCResourceSet producedResources = productionFunction == null
                ? null
                : productionFunction.GetResourceProductionModule().GetPotentialProducts;

            foreach (int amount in resourceAmounts)
            {

                // Stops at the shorter of the capacities list and the label pool, so entries past
                // the labels Setup created are not shown.
                if (index >= resourceCapacities.Count)
                {
                    break;
                }

                if (index >= Labels.Count)
                {
                    break;
                }

                bool containsResource = producedResources != null && producedResources.ContainsResource(resourcesIDs[index]);

                PCUIResourceRequestStateLabel label = Labels[index];

                if (DeactivateIfEmpty && amount == 0)
                {
                    label.gameObject.SetActive(false);
                    index++;
                    continue;
                }
                else if (!DeactivateIfEmpty && BuildingInstance && amount == 0 && !containsResource)
                {
                    label.gameObject.SetActive(false);
                    index++;
                    continue;
                }
                label.gameObject.SetActive(true);

                CheckHeapAmount(resourceCapacities[index], amount, resourcesIDs[index], label, ExecutingAmounts[index]);

                label.SetValue(amount.ToCapacityString(resourceCapacities[index]), false);

                addedLabels++;
                
                index++;
            }
            
            if (DeactivateIfEmpty && addedLabels == 0)
            {
                gameObject.SetActive(false);
            }
        }

        private void CheckHeapAmount(int resourceCapacity, int resourceAmount, string resourceID, PCUIBasicLabel label, int executingAmount)
        {
            // With CheckPrice on, capacity 100, amount 40, 50 owned and 5 in flight give 60
            // missing against 55 available. The price check is then raised and bound to the
            // label's value; with 60 owned it is cleared and unbound.
            if (CheckPrice)
            {
                int playersAmount = ResourceManager.GetResourceAmount(resourceID) + executingAmount;
                if (resourceCapacity - resourceAmount > playersAmount)
                {
                    PriceCheckEvent.NotifyPriceCheck(
                        gameObject,
                        ResourceManager.GetResource(resourceID),
                        true);
                    PriceCheckEvent.BindText(label.GetValue);
                }
                else
                {
                    PriceCheckEvent.NotifyPriceCheck(
                        gameObject,
                        ResourceManager.GetResource(resourceID),
                        false);
                    PriceCheckEvent.UnbindText(label.GetValue);
                }
            }
        }

        /// <summary>
        /// Asks the price-check event to clear any check raised for this object.
        /// </summary>
        public virtual void Clear()
        {
            PriceCheckEvent.NotifyTryClearPriceCheck(gameObject);
        }

        /// <summary>
        /// Data for one label; ExecutedAmount reaches the price check as the in-flight amount.
        /// </summary>
        public class ViewArg
        {
            public Sprite ResourceIcon;

            public string ResourceID;
            public string ResourceName;
            public int ResourceAmount;
            public int ResourceCapacity;
            public int ExecutedAmount;
        }
    }
}
