/*
 * Fills a building summary panel with citizen skills, consumed and produced resources, required
 * and offered services, shelter beds and the needs the building fulfils. When forInstance is true,
 * the skills view is hidden and the needs, services and shelter sections receive null, so they
 * hide themselves; the fulfilment section still uses the building. Resource rows are pooled in
 * Labels and reused across calls. Rows are ordered by sibling index around NeedsHeader and
 * ProductionLabel. Order matters: the resource section first hides NeedsHeader, and the services
 * section runs afterwards and can reveal it again for a required service.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Building;
using TMPro;
using UnityEngine;
using PC.Citizens.Needs;
using VM.MVVM;
using PC.ViewModels;
using PC.Citizens;
using PC.Traits;
using Zenject;

namespace PC.UI
{
    public class PCUIBuildingActivityInfoView : PCUIView, IView<PCBuildingShortInfoViewModel>
    {
        [Inject]
        private PCResourceManager ResourceManager;

        [Inject]
        private PCBuildingManager BuildingManager;

        [Inject]
        private PCCitizenNeedsDataManager NeedsDataManager;

        [SerializeField] private PCUICitizenSkillsView CitizenSkillsView;

        //Shelter
        [SerializeField] private TextMeshProUGUI ShelterHeader;
        [SerializeField] private PCUIBasicLabel ShelterLabel;

        [SerializeField] private PCUIBasicLabel ProductionLabel;

        //Needs
        [SerializeField] private TextMeshProUGUI NeedsHeader;
        [SerializeField] private PCUIBasicLabel ResourceLabel;
        [SerializeField] private PCUIBasicLabel NeedServiceLabel;
        [SerializeField] private PCUIBasicElementsContainerLabel ActivitiesFulfillmentContainer;

        [SerializeField] private TextMeshProUGUI EnablesSocialEncountersHeader;
        /// <summary>
        /// Pool of resource rows cloned from ResourceLabel; it only grows, and rows beyond the
        /// current count are deactivated rather than destroyed.
        /// </summary>
        private List<PCUIBasicLabel> Labels = new List<PCUIBasicLabel>();

        //Provided Service
        [SerializeField] private PCUIBasicLabel ProvidedServiceLabel;

        /// <summary>
        /// Called by Zenject at injection time; it clears the skills view.
        /// </summary>
        [Zenject.Inject]
        public void Initialize(PCResourceManager resourceManager, PCBuildingManager buildingManager)
        {
            CitizenSkillsView.Clear();
        }

        public void Set(PCBuildingShortInfoViewModel viewModel)
        {
            Setup(viewModel.Building, viewModel.ForInstance);
        }

        public void Setup(PCBuilding building, bool forInstance)
        {
            if (forInstance)
            {
                CitizenSkillsView.Hide();
            }
            else
            {
                CitizenSkillsView.Setup(building);
            }
            // The template row stays hidden; every visible resource row is a pooled clone.
            ResourceLabel.gameObject.TrySetActive(false);
            ResourceLabel.SetValueActive(false);

            SetupNeedsAndFunctions(forInstance ? null : building, ResourceManager);
            SetupServices(forInstance ? null : building);
            SetupShelter(forInstance ? null : building);
            SetupActivitiesFulfillments(building);
        }

        private void SetupShelter(PCBuilding building)
        {
            // Yields null for a null building or one without a shelter function, which hides the
            // header and the label.
            PCBuildingFunction fun = building ? building.GetFunctionByType(PCDataBuildingsModesTuple.EFunctionType.Shelter) : null;

            if (fun)
            {
                ShelterHeader.gameObject.SetActive(true);
                ShelterLabel.gameObject.SetActive(true);

                // Beds are the shelter Capacity plus the ShelterCapacity trait modifier. For
                // example, capacity 4 with modifier 2 shows "6". Without a traits manager the
                // modifier counts as 0.
                ShelterLabel.Set("Beds", $"{fun.Capacity + (building.BuildingTraitsManager ? building.BuildingTraitsManager.GetIntModifier(EBuildingModifiers.ShelterCapacity) : 0)}");
            }
            else
            {
                ShelterHeader.gameObject.SetActive(false);
                ShelterLabel.gameObject.SetActive(false);
            }
        }

        private void SetupNeedsAndFunctions(PCBuilding building, PCResourceManager resourceManager)
        {
            PCBuildingFunction fun = building ? building.GetFunction() : null;
            ResourceManager = resourceManager;

            int index = 0;
            // Package functions and functions without resources show neither the needs header nor
            // the production row.
            if (fun && !fun.Resources.IsEmpty() && fun.Type != PCDataBuildingsModesTuple.EFunctionType.Package)
            {
                PCResourceSet resources = fun.Resources;

                NeedsHeader.gameObject.SetActive(false);
                ProductionLabel.gameObject.TrySetActive(false);

                PCResource[] resIds = resources.GetResourcesArray();
                IEnumerable<PCResourceAsset> assets = ResourceManager.GetAllResourceAssetsByIds(resIds);
                foreach (PCResourceAsset asset in assets)
                {
                    PCUIBasicLabel resourceLabel;

                    // Creates a new row under this view only when the pool is exhausted; otherwise
                    // the row at the same index is reused.
                    if (index >= Labels.Count)
                    {
                        resourceLabel = Factory.Create(ResourceLabel, gameObject.transform);
                        Labels.Add(resourceLabel);
                    }
                    else
                    {
                        resourceLabel = Labels[index];
                    }

                    // A value of zero or less marks a consumed resource: its row moves to the end,
                    // after the needs header, and the header is shown.
                    if (resources.TryGetResourceValueById(asset.Data.ID) <= 0)
                    {
                        resourceLabel.transform.SetAsLastSibling();
                        resourceLabel.SetTitle(asset.Name() ?? "");
                        if (!NeedsHeader.gameObject.activeInHierarchy)
                        {
                            NeedsHeader.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        // A produced resource moves to the needs header's index minus one, e.g.
                        // header at 5 puts the row at 4, so it sits in the section above the
                        // header. The production row appears only when the base monthly output is
                        // positive.
                        resourceLabel.transform.SetSiblingIndex(NeedsHeader.transform.GetSiblingIndex() - 1);
                        resourceLabel.SetTitle(asset.Name() ?? "");
                        ProductionLabel.gameObject.TrySetActive(building.GetBaseResourceQuantityProducedByBuilding() > 0);
                    }

                    resourceLabel.gameObject.SetActive(true);
                    resourceLabel.SetIcon(asset.GetIcon);
                    index++;
                }

                // For example, an output of 12 shows as "12 / Month".
                ProductionLabel.SetValue($"{building.GetBaseResourceQuantityProducedByBuilding()} / Month", false, false);
            }
            else
            {
                ProductionLabel.gameObject.SetActive(false);
                NeedsHeader.gameObject.SetActive(false);
            }

            // Rows from a previous building with more resources are switched off from index
            // onward.
            Deactivate(Labels, index);
        }

        /// <summary>
        /// A null building hides both service rows and returns early. Otherwise a required service
        /// is shown just below the needs header and an offered service just below the production
        /// row.
        /// </summary>
        private void SetupServices(PCBuilding building)
        {
            //Services
            if (building.SafeIsUnityNull())
            {
                NeedServiceLabel.gameObject.SetActive(false);
                ProvidedServiceLabel.gameObject.SetActive(false);

                return;
            }

            PCBuildingServiceAsset requiredService = BuildingManager.ServiceAssetManager.GetService(building.GetServiceNeededID());
            PCBuildingServiceAsset offeredService = null;

            // offeredService stays null unless the building has a Service function.
            if (building.ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.Service))
            {
                offeredService = BuildingManager.ServiceAssetManager.GetService(building.GetFunctionByType(PCDataBuildingsModesTuple.EFunctionType.Service).ServiceId);
            }

            if (requiredService)
            {
                NeedsHeader.gameObject.SetActive(true);
                NeedServiceLabel.gameObject.SetActive(true);
                NeedServiceLabel.SetIcon(requiredService.Icon);
                NeedServiceLabel.SetValueActive(false);
                NeedServiceLabel.SetTitle(requiredService.Data.Name);

                // Placed directly below the needs header, ahead of the consumed-resource rows
                // placed last.
                NeedServiceLabel.transform.SetSiblingIndex(NeedsHeader.transform.GetSiblingIndex() + 1);
            }
            else
            {
                NeedServiceLabel.gameObject.SetActive(false);
            }

            if (offeredService)
            {
                // The production row is re-evaluated here because the resource section may have
                // hidden it when the building has no resources.
                ProductionLabel.gameObject.TrySetActive(building.GetBaseResourceQuantityProducedByBuilding() > 0);
                ProvidedServiceLabel.gameObject.SetActive(true);
                ProvidedServiceLabel.SetIcon(offeredService.Icon);
                ProvidedServiceLabel.SetValueActive(false);
                ProvidedServiceLabel.SetTitle(offeredService.Data.Name);

                ProvidedServiceLabel.transform.SetSiblingIndex(ProductionLabel.transform.GetSiblingIndex() + 1);
                ProductionLabel.SetValue($"{building.GetBaseResourceQuantityProducedByBuilding()} / Month", false, false);
            }
            else
            {
                ProvidedServiceLabel.gameObject.SetActive(false);
            }
        }

        private void SetupActivitiesFulfillments(PCBuilding building)
        {
            List<string> activitiesFulfillmentsIDs = new List<string>(); 

            // Decorative buildings list no fulfilments, which hides the container. Otherwise only
            // the first function's NeedFulfillment tuples supply the IDs.
            if(!building.ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.Decorative))
                activitiesFulfillmentsIDs = building.Functions.First().NeedFulfillment.Select(x => x.Item1).ToList();
            
            ActivitiesFulfillmentContainer.SetTitle("Fulfills Needs");

            bool hasSocialNeed = false;

            List<Sprite> sprites = new List<Sprite>();
            List<string> texts = new List<string>();

            foreach (string activityFulfillmentID in activitiesFulfillmentsIDs)
            {
                PCCitizenFulfillmentInstance fulfillmentInstance = NeedsDataManager.GetState().ActivitiesFulfillmentsByID[activityFulfillmentID];
                Sprite sprite = null;

                string providesString = fulfillmentInstance.Data.FulfillsNeedsString;

                // Social fulfilments add no icon; they only switch on the social encounters
                // header.
                if (fulfillmentInstance.GetCategory() != PCDataActivitiesFulfillmentsTuple.ECategory.Social)
                {
                    sprite = NeedsDataManager.GetActivitiesFulfillmentCategoryIcon(fulfillmentInstance.GetCategory());
                    // An entry is added only when both its icon and its text are new. Two
                    // fulfilments with the same category icon therefore collapse into one entry
                    // carrying the first one's text.
                    if (!sprites.Contains(sprite) && !texts.Contains(providesString))
                    {
                        sprites.Add(sprite);
                        texts.Add(providesString);
                    }
                }
                else
                {
                    hasSocialNeed = true;
                }
            }

            ActivitiesFulfillmentContainer.SetIcons(sprites, texts);
            // Shown whenever any ID exists, even if every ID was social and no icons were added.
            ActivitiesFulfillmentContainer.gameObject.SetActive(activitiesFulfillmentsIDs.Count > 0);
            EnablesSocialEncountersHeader.gameObject.TrySetActive(hasSocialNeed);
        }
    }
}
