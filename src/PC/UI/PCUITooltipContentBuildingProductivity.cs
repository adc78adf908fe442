/*
 * Tooltip that compares a building's current production with its standard production. SetupTooltip
 * stores the workforce and production model, fills the standard section and calls
 * RefreshProductivity. RefreshProductivity redraws the current section only when the object is
 * active and the productivity percentage has changed. Monthly output rows are pooled labels per
 * produced resource, created through the injected factory. In the standard list they hold the base
 * amount, and in the current list that amount is scaled by the productivity percentage.
 */
using Zenject;
using TMPro;
using UnityEngine;
using PC.Citizens;
using System.Collections.Generic;
using PC.ViewModels;
using VM;

namespace PC.UI
{
    public class PCUITooltipContentBuildingProductivity : VMFixedTooltipContent
    {
        [Header("Current Production")]
        [SerializeField] private TextMeshProUGUI HeaderText = null;
        [SerializeField] private PCUIBasicLabel TotalProductivityLabel = null;
        [SerializeField] private PCUIBasicLabel ProductionLabel = null;
        [SerializeField] private PCUIBasicLabel MonthlyOutput = null;
        [SerializeField] private PCUIBasicLabel IconValuePrefab = null;
        /// <summary>
        /// Pool of labels for the current section; the standard section keeps a separate pool.
        /// </summary>
        private List<PCUIBasicLabel> CurrentIconValueList = new List<PCUIBasicLabel>();

        [Header("Standart Production")]
        [SerializeField] private TextMeshProUGUI StandardHeaderText = null;
        [SerializeField] private PCUIBasicLabel TotalStandardProductionLabel = null;
        [SerializeField] private PCUIBasicLabel StandardProductionLabel = null;
        [SerializeField] private PCUIBasicLabel StandardMonthlyOutput = null;
        private List<PCUIBasicLabel> StandartIconValueList = new List<PCUIBasicLabel>();

        private PCCitizenWorkforce Workforce;
        private PCBuildingFunctionResourceProduction Model;

        [Inject] private PCDefaults Defaults = null;
        [Inject] protected GenericMonoFactory Factory = null;

        /// <summary>
        /// Cached percentage from the last redraw; -1 means nothing is cached.
        /// </summary>
        [SerializeField, HideInInspector] private int lastProductivity = -1;
        private bool Initialized;

        /// <summary>
        /// Guarded by Initialized, so the fixed titles are written once, on the first SetupTooltip
        /// call.
        /// </summary>
        public void Initialize()
        {
            if (Initialized)
                return;

            Initialized = true;

            HeaderText.text = "Current productivity";
            TotalProductivityLabel.SetTitle("Total productivity");
            ProductionLabel.SetTitle("Productivity");
            MonthlyOutput.SetTitle("Monthly output");
            MonthlyOutput.SetValue("", true, false);

            StandardHeaderText.text = "Standard production";
            TotalStandardProductionLabel.SetTitle("Total productivity");
            StandardProductionLabel.SetTitle("Productivity");
            StandardMonthlyOutput.SetTitle("Monthly output");
            StandardMonthlyOutput.SetValue("", true, false);
        }

        public void SetupTooltip(PCCitizenWorkforce workforce, PCBuildingFunctionResourceProduction model)
        {
            Initialize();

            Workforce = workforce;
            Model = model;
            // Clears the cache so a percentage cached for the previous workforce cannot stop the
            // refresh below from redrawing.
            lastProductivity = -1;

            RefreshProductivity();

            // Standard output is the per-citizen default times the slot count and is always
            // labelled 100 %. Example: 10 per citizen with 4 slots gives 40 points.
            int standartProduction = Defaults.ProductivityPerCitizen * Workforce.GetWorkforceSlots();
            TotalStandardProductionLabel.SetValue("100 %", false, false);
            StandardProductionLabel.SetValue($"{standartProduction} points", false, false);

            if (model)
            {
                PCResourceSet resources = model.GetResourceProductionModule().GetPotentialProducts;
                if (!resources.IsEmpty())
                {
                    SetupProductIcons(model, resources, StandartIconValueList, IconValuePrefab, StandardMonthlyOutput.transform, true);
                }
                StandardMonthlyOutput.gameObject.SetActive(!resources.IsEmpty());
            }
            else
            {
                StandardMonthlyOutput.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A non-negative argument is used as the percentage as given. The default -1 means the
        /// percentage is computed from the stored workforce.
        /// </summary>
        public void RefreshProductivity(int productivity = -1)
        {
            int currentProductivity = 0;
            if (productivity >= 0)
            {
                currentProductivity = productivity;
            }
            else
            {
                currentProductivity = GetProductivity(Workforce);
            }

            // Skips all work while the object is inactive or the percentage matches the cached
            // one.
            if (gameObject.activeSelf && lastProductivity != currentProductivity)
            {
                if (Model)
                {
                    PCResourceSet resources = Model.GetResourceProductionModule().GetPotentialProducts;
                    if (!resources.IsEmpty())
                    {
                        SetupProductIcons(Model, resources, CurrentIconValueList, IconValuePrefab, MonthlyOutput.transform, false);
                    }
                    MonthlyOutput.gameObject.SetActive(!resources.IsEmpty());
                }
                else
                {
                    MonthlyOutput.gameObject.SetActive(false);
                }

                lastProductivity = currentProductivity;
                TotalProductivityLabel.SetValue($"{currentProductivity}%", false, false);
                ProductionLabel.SetValue($"{Workforce.GetCalculatedProductionPoints()} points", false, false);
            }
        }

        private int GetProductivity(PCCitizenWorkforce workforce)
        {
            // Production points as a percentage of the standard amount, rounded. Example: 30
            // points with 10 per citizen and 4 slots gives 100*30/40 = 75. A null workforce or
            // zero slots gives 0, which avoids dividing by zero.
            return UnityEngine.Mathf.RoundToInt(workforce != null && workforce.GetWorkforceSlots() > 0 ? (100f * workforce.GetCalculatedProductionPoints()) / (Defaults.ProductivityPerCitizen * workforce.GetWorkforceSlots()) : 0);
        }

        private void SetupProductIcons(PCBuildingFunctionResourceProduction model, PCResourceSet resourceSet, List<PCUIBasicLabel> spritesList, PCUIBasicLabel prefab, UnityEngine.Transform root, bool standard)
        {
            // The prefab is only a template, so it is hidden; the visible labels are clones placed
            // under root.
            if (prefab.gameObject.activeSelf)
            {
                prefab.gameObject.SetActive(false);
            }

            int index = 0;
            foreach (var resources in resourceSet.ValueByResource)
            {
                PCUIBasicLabel label = null;
                if (index >= spritesList.Count)
                {
                    label = Factory.Create<PCUIBasicLabel>(prefab, root);
                    spritesList.Add(label);
                }
                else
                {
                    label = spritesList[index];
                }

                // The amount shown comes from the building function's per-milestone sum for this
                // resource's value.
                int value = model.BuildingInstance.Building.GetFunction().CountSumOfResourcesPerMilestone(true, resources.Value);
                
                label.SetIcon(resources.Key.Asset.GetIcon);
                // The current value uses integer arithmetic before rounding. Example: 7 * 75 / 100
                // = 5, because the fraction is dropped by the int division.
                label.SetValue(standard ? $"{value}" : $"{UnityEngine.Mathf.RoundToInt(value * GetProductivity(Workforce) / 100)}", false, false);
                
                label.gameObject.SetActive(true);
                // Moving each label last keeps the visible order the same as the order the
                // resources are enumerated in.
                label.transform.SetAsLastSibling();
                
                index++;
            }

            // Hides pooled labels beyond the resources written in this call.
            for (; index < spritesList.Count; index++)
            {
                spritesList[index].gameObject.SetActive(false);
            }
        }
    }
}
