/*
 * Fills a resource tooltip with the stock, the amount held in access-point buildings, a usage line
 * chosen by the resource's prediction method, daily production and demand, and the traits that
 * generate the resource. Setup passes the name, category and tooltip text to the base tooltip,
 * stores the resource and calls RefreshContent, which recomputes every part from the injected
 * managers. While the component is enabled, RefreshContent runs again whenever the total citizen
 * count changes. For sickness-risk resources it also runs when a citizen's sickness changes.
 * Resource must be assigned before the component is enabled, because OnEnable reads its prediction
 * method.
 */
using System.Linq;
using PC.Citizens;
using PC.Traits;
using TMPro;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUITooltipContentResource : VM.VMDescriptiveTooltipContent
    {
        [Inject, SerializeField] private PCResourceManager ResourceManager;
        [Inject, SerializeField] private PCBuildingManager BuildingManager;
        [Inject, SerializeField] private PCCitizenManager CitizenManager;
        [Inject, SerializeField] private PCClusterManager ClusterManager;
        [Inject, SerializeField] private PCTraitsManager TraitsManager;
        [SerializeField] private TextMeshProUGUI InStock;
        [SerializeField] private TextMeshProUGUI InAccessPoints;
        [SerializeField] private TextMeshProUGUI DailyUsage;
        [SerializeField] private GameObject SecondSeparator;
        
        [SerializeField] private PCResource Resource;
        [SerializeField] private PCUITraitLabel TraitsView;

        public void Setup(PCResource resource)
        {
            base.Setup(
                resource.GetName,
                resource.Category.Data.Name,
                resource.Asset.Data.TooltipText
            );
            Resource = resource;
            RefreshContent();
        }
        /// <summary>
        /// Returns the activated GenerateResource traits that list this resource among their
        /// affected resources. Traits of other types are dropped by the first OfType. When the
        /// manager returns null or an empty list, that value is passed through unchanged.
        /// </summary>
        private System.Collections.Generic.List<PCTraitInstance> GetResourceGenerationAffectedTraits()
        {
            var traits = TraitsManager.GetActivatedTraitsByType(PCDataTraitsTuple.EFunctionalType
                .GenerateResource);
            if (!traits.IsNullOrEmpty())
            {
                return traits.OfType<PCTraitInstanceGenerateResource>()
                    .Where(t => t.GetAffectedResources().Contains(Resource)).OfType<PCTraitInstance>()
                    .ToList();
            }

            return traits;
        }


        private void OnEnable()
        {
            // Removing the handler before adding it keeps a single subscription, so repeated
            // enables never call RefreshContent twice for one event.
            CitizenManager.GetState().EventTotalCitizenCountChanged -= RefreshContent;
            CitizenManager.GetState().EventTotalCitizenCountChanged += RefreshContent;
            if (Resource.Asset.Data.PredictionMethod == PCDataGameResourcesTuple.EPredictionMethod.SicknessRisk)
            {
                CitizenManager.GetState().EventSickCitizenChanged -= RefreshContent;
                CitizenManager.GetState().EventSickCitizenChanged += RefreshContent;
            }
            RefreshContent();
        }

        private void OnDisable()
        {
            // Both handlers are removed whatever the prediction method is, because removing a
            // handler that was never added leaves a C# event unchanged.
            CitizenManager.GetState().EventSickCitizenChanged -= RefreshContent;
            CitizenManager.GetState().EventTotalCitizenCountChanged -= RefreshContent;
        }

        public void RefreshContent()
        {
            // The separator is hidden first and shown again only by a later step that writes a
            // usage or production line, so it does not linger from an earlier refresh.
            SecondSeparator.gameObject.SetActive(false);
            InStock.SetText("In Stock: " + ResourceManager.GetResourceAmount(Resource.Asset.Data.ID));
            // Sums this resource's supply across buildings whose active function is an access
            // point with a supply entry for it. For example, two depots holding 5 and 3 give 8,
            // and a total of 0 hides the line.
            int value = BuildingManager.GetState().CreatedStructures.BuildingInstances
                .Where(b => b.ActiveFunction is PCBuildingFunctionAccessPoint resourceDepot
                            && resourceDepot.GetResourceDepotModule().SupplyManager.GetSupplyByResource(Resource) !=
                            null)
                .Sum(b => b.GetStructureInstance().GetSupplyManager().GetSupplyByResource(Resource)
                    .SupplyAmount);
            if (value == 0)
            {
                InAccessPoints.gameObject.TrySetActive(false);
            }
            else
            {
                InAccessPoints.gameObject.TrySetActive(true);
                InAccessPoints.SetText("In " + Resource.Asset.Data.AccessPointCategory + ": " + value);
            }
            RefreshDailyUsage();
            RefreshProductionInfo();
            TraitsView.Set(GetResourceGenerationAffectedTraits());
        }

        private void RefreshDailyUsage()
        {
           

            // Any prediction method other than the two handled here hides the usage line and
            // leaves the separator as RefreshContent set it.
            switch (Resource.Asset.Data.PredictionMethod)
            {
                case PCDataGameResourcesTuple.EPredictionMethod.SicknessRisk:
                    DailyUsage.gameObject.TrySetActive(true);
                    DailyUsage.SetText("Ill Citizens: " +
                                       CitizenManager.GetState().Citizens.Count(c => c.CitizenDiseaseManager.IsSick()));
                    SecondSeparator.gameObject.SetActive(true);
                    
                    break;
                case PCDataGameResourcesTuple.EPredictionMethod.Standard:
                    DailyUsage.gameObject.TrySetActive(true);

                    // Number of expected consumers. A cluster counts its citizens plus its
                    // travelers only if at least one of its buildings has an active function whose
                    // need fulfillments include the resource's prediction activity; otherwise it
                    // counts zero.
                    int cost = 0;
                    foreach (PCCluster cluster in ClusterManager.GetState().Clusters)
                    {
                        if(cluster.ClusterBuildingManager.BuildingInstances.Any(b => b.ActiveFunction && b.ActiveFunction.Function.NeedFulfillment.Any(FulfillsPredictionActivity)))
                        {
                            cost += cluster.ClusterCitizenManager.Citizens.Count +
                                    cluster.ClusterCitizenManager.GetTravelersCount();
                        }
                    }
                    // For example, PredictedUsage 0.5 with one qualifying cluster of 10 citizens
                    // and 2 travelers gives 0.5 × 12 = 6.0; with no qualifying cluster the line
                    // reads 0.0.
                    DailyUsage.SetText("Estimated daily consumption: " + (Resource.PredictedUsage * cost).ToString("0.0"));
                    SecondSeparator.gameObject.SetActive(true);

                    break;
                default:
                    DailyUsage.gameObject.TrySetActive(false);
                    break;
            }
        }

        private bool FulfillsPredictionActivity(PCDataBuildingsModesTuple.NeedFulfillmentTuple fulfillment)
        {
            return fulfillment.Item1 == Resource.Asset.Data.PredictionActivity;
        }

        public void RefreshProductionInfo()
        {
            // Builds up to two lines, each added only when its value is above zero. A newline goes
            // in only if a production line already exists, and F1 shows 12.345 as 12.3.
            string info = "";
            if (BuildingManager.IsResourceProduced(Resource))
            {
                float dailyProduction = BuildingManager.GetDailyResourceProduction(Resource.GetId());
                if (dailyProduction > 0f)
                {
                    info = info + "Daily production: " + dailyProduction.ToString("F1");
                }
            }
            if (BuildingManager.IsDemandingResource(Resource))
            {
                float dailyDemand = BuildingManager.GetDailyProductionDemandForResource(Resource.GetId());
                if (dailyDemand > 0f)
                {
                    if (info != "")
                    {
                        info += "\n";
                    }
                    info = info + "Daily demand (production): " + dailyDemand.ToString("F1");
                }
            }
            // When neither line was added, SetDescription is not called and the description passed
            // to the base in Setup stays.
            if (!info.IsNullOrEmpty())
            {
                SecondSeparator.gameObject.SetActive(true);
                SetDescription(info);
            }
        }
    }
}
