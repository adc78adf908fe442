/*
 * Fills a structure tooltip with a description, an optional action line and one label per resource
 * the structure costs. When a building is given, it also shows the building's activity info,
 * production chain, footprint size and any construction-cost trait that affects it. Initialize
 * prepares the activity view and the size title; a flag makes only the first call act. Setup
 * reuses a pool of cost labels and records each resource with its required amount and its label,
 * so SetCostLabelColor can highlight a cost through the price-check event whenever the stock is
 * below it. These stock subscriptions are dropped when the tooltip controller reports the tooltip
 * hidden, and again at the start of the next Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Extensions;
using PC.Traits;
using TMPro;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUITooltipContentStructureDetails : VM.VMFixedTooltipContent
    {
        /// <summary>
        /// Pool of cost labels made from the prefab; it is kept across Setup calls, reused by
        /// position and not destroyed here.
        /// </summary>
        [NonSerialized] List<PCUIBasicLabel> ResourceNeedElements = new List<PCUIBasicLabel>();
        /// <summary>
        /// Cost value texts currently marked as unaffordable; they are handed to the price-check
        /// event for clearing when the tooltip hides.
        /// </summary>
        private List<TextMeshProUGUI> HighlightedTexts = new List<TextMeshProUGUI>();
        /// <summary>
        /// One entry per cost label shown by the latest Setup. The two lookup methods search it to
        /// answer ValueChanged callbacks.
        /// </summary>
        private List<ResourceValueLabelRelation> LabelRelations = new List<ResourceValueLabelRelation>();

        [SerializeField] public TextMeshProUGUI DescriptionText;
        [SerializeField] public RectTransform PrefabsRoot;
        [SerializeField] public PCUIBasicLabel ResourceNeedElementPrefab;
        [SerializeField] private PCUIBuildingActivityInfoView BuildingActivityInfoView;
        [SerializeField] private PCUIProductionChainView ProductionChainView;
        [SerializeField] public RectTransform AfterResourcesSeparator;
        [SerializeField] public PCUIBasicLabel SlotsLabel;
        [SerializeField] private PCUIDetailedLabel ModifyConstructionCostTraitLabel;
        [SerializeField] private TextMeshProUGUI ActionText;

        [Inject] private PCResourceManager ResourceManager;
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private PCPriceCheckEvent PriceCheckEvent;
        [Inject] private PCTraitsManager TraitManger;
        
        private bool Initialized;

        public PCUITooltipContentStructureDetails Initialize()
        {
            if (Initialized)
            {
                return this;
            }

            // A template that sits under a parent in the hierarchy is hidden so it does not appear
            // as an extra cost row; SetupCostLabel activates each copy.
            if (ResourceNeedElementPrefab && ResourceNeedElementPrefab.transform.parent)
            {
                ResourceNeedElementPrefab.gameObject.SetActive(false);
            }
            BuildingActivityInfoView.Initialize(ResourceManager, BuildingManager);

            if (SlotsLabel)
            {
                SlotsLabel.SetTitle("Size");
            }
            
            Initialized = true;
            return this;
        }

        public PCUITooltipContentStructureDetails Setup(string description, PCResourceSet resourceNeed, PCBuilding building = null)
        {
            // Unsubscribes the previous resources before the relations are cleared; otherwise
            // their ValueChanged would keep calling SetCostLabelColor for labels that are no
            // longer tracked.
            foreach (var oldRelation in LabelRelations)
            {
                oldRelation.Resource.ValueChanged -= SetCostLabelColor;
            }
            LabelRelations.Clear();

            ActionText.gameObject.SetActive(false);

            SetupDescriptionText(description);
            if (building)
            {
                BuildingActivityInfoView.gameObject.SetActive(true);
                BuildingActivityInfoView.Setup(building, false);
            }
            else
            {
                BuildingActivityInfoView.gameObject.SetActive(false);
            }

            // i counts the labels used so far, and only costs above zero take one. For example,
            // costs of 5, 0 and 2 fill labels 0 and 1.
            int i = 0;
            if (resourceNeed != null)
            {
                foreach (KeyValuePair<PCResource, int> resourceKeyValuePair in resourceNeed.ValueByResource)
                {
                    if (resourceKeyValuePair.Value > 0)
                    {
                        PCUIBasicLabel element = null;
                        // A new label is instantiated under PrefabsRoot only when the pool runs
                        // out, so the pool grows to the length of the largest cost list seen.
                        if (i >= ResourceNeedElements.Count)
                        {
                            element = Instantiate(ResourceNeedElementPrefab, PrefabsRoot);
                            ResourceNeedElements.Add(element);
                        }
                        else
                        {
                            element = ResourceNeedElements[i];
                        }

                        SetupCostLabel(element, resourceKeyValuePair);
                        i++;
                    }
                }
            }

            // Hides pooled labels left over from a longer earlier cost list.
            while (i < ResourceNeedElements.Count)
            {
                ResourceNeedElements[i].gameObject.SetActive(false);
                i++;
            }

            ProductionChainView.gameObject.SetActive(false);
            if (building)
            {
                PCBuildingFunction productionFunction =
                    building.GetFunctionByType(PCDataBuildingsModesTuple.EFunctionType.Production);

                if (productionFunction && !productionFunction.Resources.IsEmpty())
                {
                    ProductionChainView.Setup(productionFunction.Resources, 1f, null);
                    ProductionChainView.gameObject.SetActive(true);

                }

                // Width by length, for example 3x4. Without a building the label keeps whatever
                // value it had before.
                SlotsLabel.SetValue(building.GetWidth() + "x" + building.GetLength());
            }
            if (SetModifyConstructionCostTraitLabel(building))
            {
                ModifyConstructionCostTraitLabel.gameObject.SetActive(true);
            }
            else
            {
                ModifyConstructionCostTraitLabel.gameObject.SetActive(false);
            }
            return this;
        }

        public void SetupDescriptionText(string description)
        {
            // Only an exact empty string hides the text; null is not equal to string.Empty, so
            // null is assigned and the object stays visible.
            if (description == string.Empty)
            {
                DescriptionText.gameObject.SetActive(false);
                return;
            }
            DescriptionText.gameObject.SetActive(true);
            DescriptionText.text = description;
        }

        /// <summary>
        /// Shows the given text on the action line and returns this for chaining. The next Setup
        /// hides it again.
        /// </summary>
        public PCUITooltipContentStructureDetails SetupActionText(string text, bool positive)
        {
            ActionText.gameObject.SetActive(true);
            ActionText.text = text;
            return this;
        }

        public void SetupCostLabel(PCUIBasicLabel element, KeyValuePair<PCResource, int> resourceKeyValuePair)
        {
            string  resourceId = resourceKeyValuePair.Key.GetId();
            // The tracked resource instance comes from ResourceManager by id, and the asset found
            // by the same id supplies the display name and icon.
            PCResource resource = ResourceManager.GetResource(resourceId);
            PCResourceAsset resourceAsset = ResourceManager.GetAllResourceAssets().Find(a => a.Data.ID.Equals(resourceId));
            var relation = new ResourceValueLabelRelation(resource, resourceKeyValuePair.Value, element);
            LabelRelations.Add(relation);
            element.Set(resourceAsset.Name(), resourceKeyValuePair.Value.ToString());
            element.SetIcon(resourceAsset.GetIcon);
            element.gameObject.SetActive(true);
            // Sibling indices are per parent. Moving the label to the end first, and then to the
            // separator's index below, places it just before the separator and after the labels
            // placed earlier in this pass. Without moving it to the end first, a label already
            // above the separator would land after it.
            element.transform.SetAsLastSibling();
            // Colors the label once for the current stock. The following -=/+= then keeps one
            // ValueChanged subscription per resource, even when the same resource appears in
            // successive Setups.
            SetCostLabelColor(resource);
            resource.ValueChanged -= SetCostLabelColor;
            resource.ValueChanged += SetCostLabelColor;
            // OnTooltipHide drops the stock subscriptions once the tooltip controller hides the
            // tooltip.
            VM.VMFixedTooltipController.Get().TooltipHidden += OnTooltipHide;

            element.transform.SetSiblingIndex(AfterResourcesSeparator.GetSiblingIndex());

        }

        private bool SetModifyConstructionCostTraitLabel(PCBuilding building)
        {
            var traits = TraitManger.GetActivatedTraitsByType(PCDataTraitsTuple.EFunctionalType
                .ModifyConstructionCost);
            if (traits.IsNullOrEmpty())
            {
                return false;
            }
            // Only the first activated trait is checked. It counts when it is a
            // PCTraitInstanceModifyConstructionCost whose affected buildings include this
            // building; it then fills every part of the trait label with the trait's name, icon,
            // color and description.
            var t = traits.FirstOrDefault();
            if(t is PCTraitInstanceModifyConstructionCost m && m.GetAffectedBuildings().Contains(building))
            {
                ModifyConstructionCostTraitLabel.gameObject.SetActive(true);
                ModifyConstructionCostTraitLabel.SetTitle(t.NameKey.GetTranslationFromId());
                ModifyConstructionCostTraitLabel.SetIcon(t.Icon);
                ModifyConstructionCostTraitLabel.SetTitleColor(t.Color);
                ModifyConstructionCostTraitLabel.SetSecondaryIconColor(t.Color);
                ModifyConstructionCostTraitLabel.SetValue(t.LocalizedMechDesc);
                ModifyConstructionCostTraitLabel.SetValueColor(t.Color);
                return true;
            }

            return false;
        }

        public void SetCostLabelColor(PCResource resource)
        {
            PCUIBasicLabel label = GetLabelByResource(resource);
            string resourceId = resource.GetId();
            // For example, a need of 10 with 7 in stock is highlighted. Once stock reaches 10, the
            // next ValueChanged clears the highlight, because an equal amount counts as
            // affordable.
            if (GetNeedValueByResource(resource) > ResourceManager.GetResourceAmount(resourceId))
            {
                HighlightedTexts.Add(label.GetValue);
                PriceCheckEvent.BindText(label.GetValue);
                PriceCheckEvent.NotifyPriceCheck(gameObject, resource, true);
                return;
            }

            HighlightedTexts.Remove(label.GetValue);
            PriceCheckEvent.UnbindText(label.GetValue);
            PriceCheckEvent.NotifyPriceCheck(gameObject, resource, false);
        }

        private void OnTooltipHide()
        {
            VM.VMFixedTooltipController.Get().TooltipHidden -= OnTooltipHide;
            // Clears this tooltip's price-check state and the highlighted texts, then stops
            // listening to stock changes. LabelRelations keeps its entries until the next Setup
            // clears them.
            PriceCheckEvent.NotifyTryClearPriceCheck(gameObject);
            PriceCheckEvent.NotifyClear(HighlightedTexts);
            foreach (var relation in LabelRelations)
            {
                relation.Resource.ValueChanged -= SetCostLabelColor;
            }
        }

        public PCUIBasicLabel GetLabelByResource(PCResource resource)
        {
            // Resources are compared with ==. The caller must pass a resource registered by
            // SetupCostLabel, because a field of the first match is read directly.
            return LabelRelations.Where(r => r.Resource == resource).FirstOrDefault().Label;
        }

        public int GetNeedValueByResource(PCResource resource)
        {
            return LabelRelations.Where(r => r.Resource == resource).FirstOrDefault().NeedValue;
        }

        /// <summary>
        /// Links a tracked resource to the amount the structure needs and the label that shows it.
        /// </summary>
        private class ResourceValueLabelRelation
        {
            public PCResource Resource;
            public int NeedValue;
            public PCUIBasicLabel Label;

            public ResourceValueLabelRelation(PCResource resource, int needValue, PCUIBasicLabel label)
            {
                Resource = resource;
                NeedValue = needValue;
                Label = label;
            }
        }
    }
}
