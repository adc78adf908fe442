/*
 * Builds and drives the buildings and roads toolbar: it turns building and road data into category
 * and item models, tracks which category and item to focus on, and passes player choices on to the
 * building, logistic and selection systems. Initialize must run first; it builds the categories,
 * binds the shared ToolbarModel to ToolbarViewModel and subscribes to storage, selection,
 * tribe-view and input events. Other code asks for a category, building or resource to be shown
 * through the public Toggle* methods, which store focus targets that ActivateCategory,
 * ActivateBuilding and RefreshToolbarItemStates read later. Clicking a toggle chooses a structure
 * or road, which hands placement to the selection controller and fills the details view; cancel
 * input and background clicks either clear that choice or close the toolbar. Uninstall, also
 * called from OnDestroy, removes the subscriptions and clears the references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.ViewModels;
using PC.Logistics;
using PC.TechTree;
using PC.TerrainGrid;
using PC.WorldView;
using Sirenix.Utilities;
using VM;

namespace PC.UI
{
    /// <summary>
    /// The focus fields below act as one-shot requests: the public Toggle* methods set them, and
    /// the toggle callbacks that run later read them and usually clear them.
    /// </summary>
    public class PCUIBuildingsToolbarView : PCUIViewExpandedForToggleActivation
    {
        // Inject section
        [Zenject.Inject] private PCBuildingManager BuildingManager;
        [Zenject.Inject] private PCLogisticManager LogisticManager;
        [Zenject.Inject] private PCResourceManager ResourceManager;
        [Zenject.Inject] private PCTechTreeManager TechTreeManager;

        /// <summary>
        /// Lazily resolved, so the default view is only fetched the first time PrepareToBuildChoose
        /// reads Value.
        /// </summary>
        [Zenject.Inject(Id = EViewType.Default)] private Zenject.LazyInject<IView> ViewDefault;
        /// <summary>
        /// These three are optional injections, yet Initialize, the build methods and the cancel
        /// handlers use them without a null check; only Uninstall checks SelectionController first.
        /// </summary>
        [Zenject.InjectOptional] protected PCTerrainGridSelectionController SelectionController;
        [Zenject.InjectOptional] protected PCDepositGroupSelectionController DepositGroupSelectionController;
        [Zenject.InjectOptional] protected PCWorldViewController WorldViewController;

        private PCUIController _UIController;

        /// <summary>
        /// Shared state for the toolbar: the flags set on this model (enabled, interactable,
        /// storage available, selected category) are what ToolbarViewModel shows once
        /// SetupBuildingCategories binds it.
        /// </summary>
        private PCToolbarTribesAndBuildingsModel ToolbarModel = new PCToolbarTribesAndBuildingsModel();
        [UnityEngine.SerializeField] public PCToolbarTribesAndBuildingsViewModel ToolbarViewModel;
        [UnityEngine.SerializeField] public PCBuildingCategoriesListViewModel CategoriesListViewModel;
        [UnityEngine.SerializeField] public PCBuldingsNewItemIndicatorViewModel BuldingsNewItemIndicatorViewModel;
        [UnityEngine.SerializeField] public PCBuldingsNewItemIndicatorViewModel RoadsNewItemIndicatorViewModel;
        public UnityEngine.Events.UnityEvent ShowTribesToolbarEvent;
        [UnityEngine.SerializeField] public UnityEngine.UI.ToggleGroup CategoryToggleGroup;
        [UnityEngine.SerializeField] public UnityEngine.UI.ToggleGroup BuildingsToggleGroup;
        [UnityEngine.SerializeField] public UnityEngine.UI.Toggle BuildingCategoryToggle;
        [UnityEngine.SerializeField] public UnityEngine.UI.Toggle RoadCategoryToggle;

        [Zenject.Inject] private PCUITribesInfoAndRelationsView TribesInfoAndRelationsView;

        [UnityEngine.SerializeField] private PCCoreEventTribeParameter OpenTribeInfoWindow;
        [UnityEngine.SerializeField] private VMEventVoid OpenTribeRelations;
        [UnityEngine.SerializeField] private VMEventVoid OpenChangeLeader;
        [UnityEngine.SerializeField] private VMEventVoid CloseTribeInfoWindow;
        /// <summary>
        /// Set by the programmatic Toggle* methods and cleared by the next OnBackgroundClickAction,
        /// so the same click that opened the toolbar from code doesn't also close it as a
        /// background click.
        /// </summary>
        private bool ForcedToggle = false;
        /// <summary>
        /// Id of the last category picked in CategoriesFromList mode; ShowBuildingsToolbar reopens
        /// it. An empty value means nothing is remembered yet and the first unlocked non-road
        /// category is used.
        /// </summary>
        private string PreviousBuildingCategoryId = string.Empty;
        /// <summary>
        /// Captured in BuildingToggleClicked and given back to the event system in
        /// ResetBuildingToggles, so a gamepad user returns to the toggle they used.
        /// </summary>
        private UnityEngine.GameObject PreviouslySelectedBuildingToggle;
        /// <summary>
        /// True only while ShowBuildingsToolbar runs, so any SetupBuildingsForCategory call made
        /// during that time doesn't overwrite PreviousBuildingCategoryId.
        /// </summary>
        private bool DoNotSaveAsPreviousCategory = false;
        
        /// <summary>
        /// Item plus exact level to select; ActivateBuilding uses it once and then clears it.
        /// </summary>
        public Tuple<PCBuldingToolbarItemModel, IBuildableArchetype> ItemToFocusOn;
        /// <summary>
        /// Category to open next; ActivateCategory uses it and always sets it back to null.
        /// </summary>
        public PCBuldingsCategoryModel CategoryToFocusOn;
        /// <summary>
        /// The only category in which RefreshToolbarItemStates applies resource or building
        /// highlights; other categories just get refreshed.
        /// </summary>
        private PCBuldingsCategoryModel CategoryToFocusOnResource;
        /// <summary>
        /// When set, items whose levels produce this resource are highlighted; this takes priority
        /// over BuildingToHighlightOnPanelOpened.
        /// </summary>
        public PCResource ResourceToFocusOnProductionBuildings;
        public IStructureDetailsProvider BuildingToHighlightOnPanelOpened;

        /// <summary>
        /// Raised by CancelBuildingOrRoad just before the chosen building or road is cancelled.
        /// </summary>
        public event Action EventBuidlingCanceledOnUi;

        /// <summary>
        /// The categories are built before anything else, because later handlers such as
        /// OnNewStructureInstanceCreated look items up in CategoriesList. The null argument only
        /// stands for the building instance that the check doesn't use; at startup the toolbar is
        /// disabled if no storage exists.
        /// </summary>
        public void Initialize(PCUIController uIController)
        {
            _UIController = uIController;
            SetupBuildingCategories();
            CheckForStorageAndDisableBuildingsToggle(null);
            
            // Each subscription removes the handler before adding it, so calling Initialize more
            // than once still leaves one handler per event.
            TribesInfoAndRelationsView.EventViewShown -= DisableBuildingsToggle;
            TribesInfoAndRelationsView.EventViewShown += DisableBuildingsToggle;

            TribesInfoAndRelationsView.EventViewHidden -= EnableBuildingsToggle;    
            TribesInfoAndRelationsView.EventViewHidden += EnableBuildingsToggle;

            // Both ways of leaving placement mode (a cancelled building and a cancelled road
            // deconstruction) clear the item toggles in the same way.
            SelectionController.BuildingCanceled -= ResetBuildingToggles;
            SelectionController.BuildingCanceled += ResetBuildingToggles;

            SelectionController.RoadDeconstructionModeCanceled -= ResetBuildingToggles;
            SelectionController.RoadDeconstructionModeCanceled += ResetBuildingToggles;

            // The storage count decides whether the toolbar can be used; see
            // EnableOrDisableBuildingsToggleBasedOnStorageNumber.
            BuildingManager.GetState().CreatedStructures.EventNonSerializedStorageInstancesCountChanged -= EnableOrDisableBuildingsToggleBasedOnStorageNumber;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedStorageInstancesCountChanged += EnableOrDisableBuildingsToggleBasedOnStorageNumber;

            BuildingManager.GetState().EventBuildingInstanceCreated -= OnNewStructureInstanceCreated;
            BuildingManager.GetState().EventBuildingInstanceCreated += OnNewStructureInstanceCreated;

            // A long press on cancel and the toolbar shortcut are handled by HandleCancelButton
            // and HandleBuildingsToolbarButtonDown.
            InputManager.EventUICancelLongPress -= HandleCancelButton;
            InputManager.EventUICancelLongPress += HandleCancelButton;
            InputManager.ToggleBuildingsToolbarButtonDown -= HandleBuildingsToolbarButtonDown;
            InputManager.ToggleBuildingsToolbarButtonDown += HandleBuildingsToolbarButtonDown;
        }
        
        /// <summary>
        /// Each source is null-checked before unsubscribing, so Uninstall can run again from
        /// OnDestroy after a first call has already cleared these fields.
        /// </summary>
        public override void Uninstall()
        {
            if (TribesInfoAndRelationsView != null)
            {
                TribesInfoAndRelationsView.EventViewShown -= DisableBuildingsToggle;
                TribesInfoAndRelationsView.EventViewHidden -= EnableBuildingsToggle;
            }

            if (SelectionController != null)
            {
                SelectionController.BuildingCanceled -= ResetBuildingToggles;
                SelectionController.RoadDeconstructionModeCanceled -= ResetBuildingToggles;
            }

            // GetState is only called when BuildingManager exists, and CreatedStructures is
            // checked on its own before its event is used.
            if (BuildingManager?.GetState() != null)
            {
                if (BuildingManager.GetState().CreatedStructures != null)
                {
                    BuildingManager.GetState().CreatedStructures.EventNonSerializedStorageInstancesCountChanged -= EnableOrDisableBuildingsToggleBasedOnStorageNumber;
                }

                BuildingManager.GetState().EventBuildingInstanceCreated -= OnNewStructureInstanceCreated;
            }

            if (InputManager != null)
            {
                InputManager.EventUICancelLongPress -= HandleCancelButton;
                InputManager.ToggleBuildingsToolbarButtonDown -= HandleBuildingsToolbarButtonDown;
            }

            // Dropping these references after unsubscribing lets the injected services and models
            // be freed even while this component object still exists.
            _UIController = null;
            
            BuildingManager = null;
            LogisticManager = null;
            ResourceManager = null;
            TechTreeManager = null;
            CategoryToggleGroup = null;
            BuildingCategoryToggle = null;
            BuildingsToggleGroup = null;
            RoadCategoryToggle = null;
            SelectionController = null;
            TribesInfoAndRelationsView = null;
            // Setting the event to null removes every outside subscriber at once.
            EventBuidlingCanceledOnUi = null;
            DepositGroupSelectionController = null;
            ViewDefault = null;
            PreviouslySelectedBuildingToggle = null;
            ToolbarModel = null;
            WorldViewController = null;

            base.Uninstall();
        }

        /// <summary>
        /// Destruction goes through the same cleanup as an explicit Uninstall.
        /// </summary>
        protected override void OnDestroy()
        {
            Uninstall();

            base.OnDestroy();
        }

        /// <summary>
        /// Clears the "new" badge on the toolbar item for the archetype that was just built. A
        /// missing building, category, matching category model or matching item leaves every badge
        /// unchanged.
        /// </summary>
        private void OnNewStructureInstanceCreated(PCBuildingInstance buildingInstance)
        {
            PCBuldingsCategoryModel categoryModel = null;
            IBuildableArchetype buildableArchetype = null;
            var building = buildingInstance.Building;
            if (building && building.Category)
            {
                categoryModel = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId == building.Category.Id);
                buildableArchetype = building;
            }

            // ContainsArchetype matches any level of the item, so building a level-2 version also
            // clears the badge of its level-1 item.
            var buildingsInGroup = categoryModel?.BuildingsInCategory.FirstOrDefault(c => c.ContainsArchetype(buildableArchetype));
            if (buildingsInGroup == null)
            {
                return;
            }
            
            buildingsInGroup.IsNewItem = false;
        }
        
        /// <summary>
        /// Any count above zero makes the toolbar usable and marks storage as available; zero
        /// disables the toolbar and marks storage as unavailable.
        /// </summary>
        private void EnableOrDisableBuildingsToggleBasedOnStorageNumber(int storageInGameCount)
        {
            if (storageInGameCount > 0)
            {
                ToolbarModel.BuildingsToolbarInteractable = true;
                ToolbarModel.AnyStorageAvailable = true;
                return;
            }
            
            DisableBuildingsToggle();
            ToolbarModel.AnyStorageAvailable = false;
        }

        /// <summary>
        /// Only turns things off: with at least one storage building it returns and leaves the
        /// interactable flag as it was.
        /// </summary>
        private void CheckForStorageAndDisableBuildingsToggle(PCBuildingInstance a)
        {
            if (BuildingManager.GetState().CreatedStructures.StorageBuildingInstances.Count > 0)
            {
                return;
            }
            
            DisableBuildingsToggle();
            ToolbarModel.AnyStorageAvailable = false;
        }

        private void DisableBuildingsToggle()
        {
            ToolbarModel.BuildingsToolbarInteractable = false;
        }

        /// <summary>
        /// Re-enables the toolbar only when storage exists, so hiding the tribe view can't unlock
        /// the toolbar for a player with no storage.
        /// </summary>
        private void EnableBuildingsToggle()
        {
            if (BuildingManager.GetState().CreatedStructures.StorageBuildingInstances.Count > 0)
            {
                ToolbarModel.BuildingsToolbarInteractable = true;
                ToolbarModel.AnyStorageAvailable = true;
            }
        }
        
        /// <summary>
        /// true means the related view was shown, so the toolbar is disabled; false goes through
        /// the storage check in EnableBuildingsToggle.
        /// </summary>
        public void ChangeBuildingsToggleInteractableOnEventShownIfPossible(bool active)
        {
            if (active)
            {
                DisableBuildingsToggle();
                return;
            }
            
            EnableBuildingsToggle();
        }

        /// <summary>
        /// Only acts on activation, and does nothing if the tribes toolbar is already on. Turning
        /// it on always turns the buildings toolbar off, while false never hides the tribes
        /// toolbar.
        /// </summary>
        public void ShowTribesToolbar(bool active)
        {
            if (!active)
            {
                return;
            }

            if (ToolbarModel.TribesToolbarEnabled)
            {
                return;
            }
            
            ToolbarModel.TribesToolbarEnabled = true;
            ToolbarModel.BuildingsToolbarEnabled = false;
        }

        /// <summary>
        /// When opening, the category to focus on is chosen in this order: one already set by a
        /// Toggle* method, then the remembered category, then the first unlocked category that
        /// isn't the roads category.
        /// </summary>
        public void ShowBuildingsToolbar(bool active)
        {
            if (active)
            {
                DoNotSaveAsPreviousCategory = true;
                
                CategoriesListViewModel.CategoryDisplayMode = PCBuildingCategoriesListViewModel.ECategoryDisplayMode.CategoriesFromList;

                if (CategoryToFocusOn == null)
                {
                    if (!PreviousBuildingCategoryId.IsNullOrEmpty())
                    {
                        // If the remembered id is no longer in the list, FirstOrDefault gives
                        // null, and the toolbar opens with no category focused.
                        var categoryModel = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId == PreviousBuildingCategoryId);
                        CategoryToFocusOn = categoryModel;
                    }
                    else
                    {
                        var firstAvailableCategory = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.IsUnlocked && c.CategoryNameKey != ToolbarViewModel.CategoryNameKeyForRoads);
                        // The chosen id is stored right away; when no category is unlocked, an
                        // empty id is stored so the next opening searches again.
                        PreviousBuildingCategoryId = firstAvailableCategory != null ? firstAvailableCategory.CategoryId : "";
                        CategoryToFocusOn = firstAvailableCategory;
                    }
                }
                
                ToolbarModel.BuildingsToolbarEnabled = true;
                DoNotSaveAsPreviousCategory = false;
            }
            else
            {
                // Closing turns every category toggle off (allowSwitchOff true), clears the item
                // toggles and hides the toolbar.
                CategoryToggleGroup.SetAllTogglesOff(true);
                ResetBuildingToggles();
                ToolbarModel.BuildingsToolbarEnabled = false;
            }
        }

        /// <summary>
        /// Opens in Roads mode with the roads category, which is found by its name key because the
        /// synthetic roads category has no CategoryId. This path never updates
        /// PreviousBuildingCategoryId.
        /// </summary>
        public void ShowRoadsToolbar(bool active)
        {
            if (active)
            {
                CategoriesListViewModel.CategoryDisplayMode = PCBuildingCategoriesListViewModel.ECategoryDisplayMode.Roads;
                var roadCategoryModel = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryNameKey == ToolbarViewModel.CategoryNameKeyForRoads);
                CategoryToFocusOn = roadCategoryModel;
                ToolbarModel.BuildingsToolbarEnabled = true;
            }
            else
            {
                CategoryToggleGroup.SetAllTogglesOff(true);
                ResetBuildingToggles();
                ToolbarModel.BuildingsToolbarEnabled = false;
            }
        }

        /// <summary>
        /// The shortcut does nothing while the toolbar isn't interactable, which is the case when
        /// there is no storage or the tribe view is open; otherwise it toggles the toolbar open or
        /// closed.
        /// </summary>
        private void HandleBuildingsToolbarButtonDown()
        {
            if (!ToolbarModel.BuildingsToolbarInteractable)
            {
                return;
            }
            
            if (!ToolbarModel.BuildingsToolbarEnabled)
            {
                ShowBuildingsToolbar(true);
                // Puts UI navigation into this region so a gamepad user can move through the
                // toolbar right away.
                GetComponent<PCUIRegion>()?.EnterRegionInFirstView();
                BuildingCategoryToggle.isOn = true;
            }
            else
            {
                ShowBuildingsToolbar(false);
                BuildingCategoryToggle.isOn = false;
            }
        }

        /// <summary>
        /// Item states are refreshed even when the same category is selected again, so highlights
        /// set after the first selection still show.
        /// </summary>
        public void SetupBuildingsForCategory(PCBuldingsCategoryModel category)
        {
            RefreshToolbarItemStates(category);
            
            if (category == ToolbarModel.SelectedCategory)
            {
                return;
            }

            ToolbarModel.SelectedCategory = category;
            
            // While ShowBuildingsToolbar is opening, the selection is recorded, but the remembered
            // category isn't overwritten.
            if (DoNotSaveAsPreviousCategory)
            {
                return;
            }
            
            // Only categories picked in the normal list mode are remembered; picking the roads
            // category never replaces the remembered building category.
            if (CategoriesListViewModel.CategoryDisplayMode == PCBuildingCategoriesListViewModel.ECategoryDisplayMode.CategoriesFromList)
            {
                PreviousBuildingCategoryId = category.CategoryId;
            }
        }

        /// <summary>
        /// Marks every item active, clears its old highlight, then highlights it if it matches the
        /// current focus target, and always ends by asking the item to refresh.
        /// </summary>
        private void RefreshToolbarItemStates(PCBuldingsCategoryModel category)
        {
            foreach (var building in category.BuildingsInCategory)
            {
                building.IsActiveInCategory = true;
                building.ShowHighlightFromHyperlink = false;
                
                // No highlight applies if there's no resource and no building target, or if this
                // isn't the focused category; in that case the item is only refreshed.
                if (((ResourceToFocusOnProductionBuildings == null) && BuildingToHighlightOnPanelOpened == null) || (CategoryToFocusOnResource != category))
                {
                    building.InvokeEventRefreshModel();
                    continue;
                }

                // With a resource target, the item is highlighted if any of its three levels
                // produces it. Example: lvl1 doesn't produce it, lvl2 does → true after the second
                // check.
                if (ResourceToFocusOnProductionBuildings)
                {
                    if (IsProducingResource(building.StructureInstanceLvl1 as IStructureDetailsProvider))
                    {
                        building.ShowHighlightFromHyperlink = true;
                    }
                    else if (IsProducingResource(building.StructureInstanceLvl2 as IStructureDetailsProvider))
                    {
                        building.ShowHighlightFromHyperlink = true;
                    }
                    else if (IsProducingResource(building.StructureInstanceLvl3 as IStructureDetailsProvider))
                    {
                        building.ShowHighlightFromHyperlink = true;
                    }
                }
                else if (BuildingToHighlightOnPanelOpened != null)
                {
                    if (building.StructureInstanceLvl1 as IStructureDetailsProvider == BuildingToHighlightOnPanelOpened)
                    {
                        building.ShowHighlightFromHyperlink = true;
                    }
                    else if (building.StructureInstanceLvl2 as IStructureDetailsProvider == BuildingToHighlightOnPanelOpened)
                    {
                        building.ShowHighlightFromHyperlink = true;
                    }
                    else if (building.StructureInstanceLvl3 as IStructureDetailsProvider == BuildingToHighlightOnPanelOpened)
                    {
                        building.ShowHighlightFromHyperlink = true;
                    }
                }

                building.InvokeEventRefreshModel();
            }
        }

        /// <summary>
        /// Only unlocked items count, and any one of their three levels producing the focused
        /// resource is enough.
        /// </summary>
        private bool HasBuildingThatProducesResource(PCBuldingsCategoryModel category)
        {
            foreach (var building in category.BuildingsInCategory)
            {
                if (building.IsUnlocked)
                {
                    if (IsProducingResource(building.StructureInstanceLvl1 as IStructureDetailsProvider))
                    {
                        return true;
                    }
                    
                    if (IsProducingResource(building.StructureInstanceLvl2 as IStructureDetailsProvider))
                    {
                        return true;
                    }
                    
                    if (IsProducingResource(building.StructureInstanceLvl3 as IStructureDetailsProvider))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// A missing provider or building gives false. Otherwise it returns true on the first
        /// unlocked function that has an entry with a value above 0 for
        /// ResourceToFocusOnProductionBuildings.
        /// </summary>
        private bool IsProducingResource(IStructureDetailsProvider buildingDetailsProvider)
        {
            if (buildingDetailsProvider == null || !buildingDetailsProvider.ProvideBuilding)
            {
                return false;
            }

            foreach (var function in buildingDetailsProvider.ProvideBuilding.GetUnlockedFunctions)
            {
                var showProcess = function.Resources.ValueByResource.Any(r => r.Value > 0 && r.Key == ResourceToFocusOnProductionBuildings);
                if (showProcess)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The category comes from categoryId when given; otherwise from the category of
        /// BuildingToHighlightOnPanelOpened. The result becomes CategoryToFocusOn.
        /// </summary>
        public void ToggleToolbarOnBuildingCategory(string categoryId, string resourceId = null)
        {
            ForcedToggle = true;
            PCBuldingsCategoryModel categoryToFocusOn = null;
            
            if (!categoryId.IsNullOrEmpty())
            {
                categoryToFocusOn = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId == categoryId);
            }
            else if (BuildingToHighlightOnPanelOpened != null)
            {
                categoryToFocusOn = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId.Equals(BuildingToHighlightOnPanelOpened.ProvideBuilding.Category.Data.ID));
            }
            
            CategoryToFocusOn = categoryToFocusOn;

            // A resource id also sets the resource and the category where highlights apply. If
            // that category has no unlocked producer of the resource, the focus moves to another
            // category that does.
            if (!resourceId.IsNullOrEmpty())
            {
                ResourceManager.TryGetResource(resourceId, out ResourceToFocusOnProductionBuildings);
                CategoryToFocusOnResource = categoryToFocusOn;

                if (ResourceToFocusOnProductionBuildings && !HasBuildingThatProducesResource(CategoryToFocusOnResource))
                {
                    // The loop doesn't stop at the first match, so the last matching category in
                    // list order wins. Example: B and C both produce the resource → C.
                    foreach (var cat in CategoriesListViewModel.CategoriesList)
                    {
                        if (cat != categoryToFocusOn && HasBuildingThatProducesResource(cat))
                        {
                            CategoryToFocusOn = cat;
                            CategoryToFocusOnResource = cat;
                        }
                    }
                }
            }
            else if (BuildingToHighlightOnPanelOpened != null)
            {
                CategoryToFocusOnResource = categoryToFocusOn;
            }
            
            // If the buildings toggle is already on, setting isOn again wouldn't change anything,
            // so the category is toggled directly here.
            if (!BuildingCategoryToggle.isOn)
            {
                BuildingCategoryToggle.isOn = true;
            }
            else
            {
                CategoryToFocusOn?.InvokeForceToggleCategory();
            }
        }

        /// <summary>
        /// Uses the pending category once; CategoryToFocusOn is cleared whether or not one was set.
        /// </summary>
        public void ActivateCategory()
        {
            if (CategoryToFocusOn != null)
            {
                CategoryToFocusOn.InvokeForceToggleCategory();
            }
            CategoryToFocusOn = null;
        }
        
        /// <summary>
        /// Does nothing while the tuple or its item is null; in that case ItemToFocusOn is left as
        /// it is. Otherwise it selects the stored level and clears the request.
        /// </summary>
        public void ActivateBuilding()
        {
            if (ItemToFocusOn == null || ItemToFocusOn.Item1 == null)
            {
                return;
            }
            
            ItemToFocusOn.Item1.InvokeForceToggleOnSpecificBuildingLevel(ItemToFocusOn.Item2);
            ItemToFocusOn = null;
        }
        
        /// <summary>
        /// Opens the toolbar on the item that contains the given structure's archetype and records
        /// the exact level to select. Buildings go through the buildings toggle. The default road
        /// LogisticRoadToBuild goes through the roads toggle, because SetupRoadsCategories places
        /// it only in the roads category; other roads are looked up in their own building category.
        /// </summary>
        public void ToggleToolbarOnBuilding(IStructureDetailsProvider structureDetailsProvider)
        {
            ForcedToggle = true;
            PCBuldingsCategoryModel categoryToFocusOn = null;
            IBuildableArchetype buildableArchetype = null;
            
            var building = structureDetailsProvider.ProvideBuilding;
            if (building)
            {
                categoryToFocusOn = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId == building.Category.Id);
                buildableArchetype = building;
                CategoryToFocusOn = categoryToFocusOn;
                ItemToFocusOn = new Tuple<PCBuldingToolbarItemModel, IBuildableArchetype>(categoryToFocusOn?.BuildingsInCategory.FirstOrDefault(c => c.ContainsArchetype(buildableArchetype)), buildableArchetype);
                
                if (!BuildingCategoryToggle.isOn)
                {
                    BuildingCategoryToggle.isOn = true;
                }
                else
                {
                    // The toggle is already on, so no toggle callback will follow; the level is
                    // selected directly.
                    ItemToFocusOn.Item1.InvokeForceToggleOnSpecificBuildingLevel(ItemToFocusOn.Item2);
                }
                
                return;
            }
            
            var road = structureDetailsProvider.ProvideRoad;
            if (road)
            {
                buildableArchetype = road;
                if (road != ToolbarViewModel.LogisticRoadToBuild)
                {
                    categoryToFocusOn = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId == road.Category.Id);
                    CategoryToFocusOn = categoryToFocusOn;
                    ItemToFocusOn = new Tuple<PCBuldingToolbarItemModel, IBuildableArchetype>(categoryToFocusOn?.BuildingsInCategory.FirstOrDefault(c => c.ContainsArchetype(buildableArchetype)), buildableArchetype);
                    
                    if (!BuildingCategoryToggle.isOn)
                    {
                        BuildingCategoryToggle.isOn = true;
                    }
                }
                else
                {
                    categoryToFocusOn = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryNameKey == ToolbarViewModel.CategoryNameKeyForRoads);
                    CategoryToFocusOn = categoryToFocusOn;
                    ItemToFocusOn = new Tuple<PCBuldingToolbarItemModel, IBuildableArchetype>(categoryToFocusOn?.BuildingsInCategory.FirstOrDefault(c => c.ContainsArchetype(buildableArchetype)), buildableArchetype);
                    
                    if (!RoadCategoryToggle.isOn)
                    {
                        RoadCategoryToggle.isOn = true;
                    }
                    else
                    {
                        ItemToFocusOn.Item1.InvokeForceToggleOnSpecificBuildingLevel(ItemToFocusOn.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the structure to highlight and opens its category; a null id makes
        /// ToggleToolbarOnBuildingCategory take the category from this structure.
        /// </summary>
        public void ToggleToolbarWithBuildingHighlighted(IStructureDetailsProvider structureDetailsProvider)
        {
            BuildingToHighlightOnPanelOpened = structureDetailsProvider;
            ToggleToolbarOnBuildingCategory(null);
        }

        /// <summary>
        /// A long press first cancels what is being placed: if a building, a road or road
        /// deconstruction is active, only the item toggles are cleared. With nothing active, it
        /// closes the toolbar.
        /// </summary>
        private void HandleCancelButton()
        {
            if (!BuildingManager.ChosenBuildingToBuild && !LogisticManager.ChosenLogisticRoadToBuild && !SelectionController.RoadDeconstructionMode)
            {
                CloseBuildingToolbar();
                return;
            }
            
            ResetBuildingToggles();
        }

        /// <summary>
        /// Closing goes through ShowTribesToolbarEvent, and the highlight targets are cleared so
        /// the next opening doesn't highlight old items.
        /// </summary>
        private void CloseBuildingToolbar()
        {
            ShowTribesToolbarEvent?.Invoke();
            ResourceToFocusOnProductionBuildings = null;
            BuildingToHighlightOnPanelOpened = null;
            CategoryToFocusOnResource = null;
        }

        /// <summary>
        /// Skipped while a transform is selected, so the selection and its details view stay in
        /// place.
        /// </summary>
        public void ResetBuildingToggles()
        {
            if (SelectionController.SelectedTransform)
            {
                return;
            }
            
            BuildingsToggleGroup.SetAllTogglesOff(true);
            // The details view is hidden together with the toggles, because it shows the item that
            // was just deselected.
            _UIController.StructureDetailsView4K.Hide();
            
            // With a gamepad, focus goes back to the region and to the toggle used last, so
            // navigation doesn't get lost when the toggles turn off.
            if (InputManager.IsJoystick)
            {
                var region = GetComponent<PCUIRegion>();

                if (region)
                {
                    region.EnterRegionInFirstView();
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(PreviouslySelectedBuildingToggle);
                }
            }
        }
        
        /// <summary>
        /// Any change of category deactivates the items of the previous category and clears their
        /// toggles. Switching a category off also clears SelectedCategory; a null SelectedCategory
        /// makes this a no-op.
        /// </summary>
        public void CategoryToggled(bool active)
        {
            if (ToolbarModel.SelectedCategory == null)
            {
                return;
            }

            foreach (var building in ToolbarModel.SelectedCategory.BuildingsInCategory)
            {
                building.IsActiveInCategory = false;
            }

            ResetBuildingToggles();

            if (!active)
            {
                ToolbarModel.SelectedCategory = null;
            }
        }

        /// <summary>
        /// Road deconstruction is cancelled first, so choosing an item always leaves that mode. The
        /// currently selected UI object is saved for ResetBuildingToggles.
        /// </summary>
        public void BuildingToggleClicked(IStructureDetailsProvider buildingModel)
        {
            SelectionController.CancelRoadDeconstructionMode();
            PreviouslySelectedBuildingToggle = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

            // The model is tested as a building and as a road on its own; a model that is neither
            // does nothing.
            var structure = buildingModel as PCBuilding;
            if (structure)
            {
                ExecuteBuildingProcess(structure);
            }          
            
            var road = buildingModel as PCLogisticRoad;
            if (road)
            {
                ExecuteRoadBuildProcess(road);
            }          
        }

        /// <summary>
        /// Only deselection matters. With a gamepad and no cancel in progress, deselection confirms
        /// the placement; otherwise the current choice is cancelled.
        /// </summary>
        public void BuildingToggled(bool active)
        {
            if (!active)
            {
                if (InputManager.IsJoystick && !InputManager.IsCancelAnyMode)
                {
                    SelectionController.ConstructBuilding();
                }
                else
                {
                    CancelBuildingOrRoad();
                }
            }
        }

        /// <summary>
        /// Nothing is raised or cancelled if no building or road is being placed.
        /// </summary>
        private void CancelBuildingOrRoad()
        {
            if (BuildingManager.ChosenBuildingToBuild || LogisticManager.ChosenLogisticRoadToBuild)
            {
                EventBuidlingCanceledOnUi?.Invoke();
                SelectionController.CancelChoosedBuilding(false);
            }
        }

        /// <summary>
        /// Placement is cancelled before the mode changes, so deconstruction and placement are
        /// never active together.
        /// </summary>
        public void RoadDeconstructionToggleClick(bool isOn)
        {
            SelectionController.CancelChoosedBuilding(false);
            SelectionController.SetRoadDeconstructionMode(isOn);
        }
        
        public void ExecuteRoadBuildProcess(PCLogisticRoad roadToBuild)
        {
            SelectionController.CancelRoadDeconstructionMode();
            TryChooseRoadToBuild(roadToBuild);
        }
        
        /// <summary>
        /// PrepareToBuildChoose runs before the checks, so the previous choice is cancelled even if
        /// this road can't be chosen. Then the order is: clear build materials, register the road
        /// as chosen, give the selection controller its prefab, size and colour, fill the details
        /// view, and refresh the range highlights.
        /// </summary>
        private void TryChooseRoadToBuild(PCLogisticRoad road)
        {
            PrepareToBuildChoose();

            if (road && road.Asset.Prefab && SelectionController)
            {
                SelectionController.ForceClearMaterialsForBuilds();
                LogisticManager.ChooseRoadToBuild(road);
                SelectionController.SetObjectToBuild(road.Asset.Prefab, road.GetWidth(), road.GetLength(), road.Asset.PrimitiveColor, true);
                ShowRoadDetailsView(road);
                WorldViewController.RangesHighlightController.RequestRefresh(true, true);
            }
        }

        private void ShowRoadDetailsView(PCLogisticRoad road)
        {
            _UIController.StructureDetailsView4K?.Setup(road);
        }

        /// <summary>
        /// Gamepad use takes two presses: the first press on a building that isn't chosen yet
        /// chooses it and marks the joystick as ready to build; pressing the chosen building again
        /// constructs it. Mouse input always just chooses.
        /// </summary>
        private void ExecuteBuildingProcess(PCBuilding structureToBuild)
        {
            if (InputManager.IsJoystick)
            {
                if (BuildingManager.ChosenBuildingToBuild == null || BuildingManager.ChosenBuildingToBuild != structureToBuild)
                {
                    InputManager.JoystickIsPreparedToBuild = true;
                    TryChooseStructureToBuild(structureToBuild);
                }
                else if (BuildingManager.ChosenBuildingToBuild == structureToBuild)
                {
                    SelectionController.ConstructBuilding();
                }
            }
            else
            {
                TryChooseStructureToBuild(structureToBuild);
            }
        }
        
        /// <summary>
        /// Choosing the building that is already chosen returns at once, so the placement in
        /// progress isn't reset.
        /// </summary>
        public void TryChooseStructureToBuild(PCBuilding structure)
        {
            if (BuildingManager.ChosenBuildingToBuild == structure)
            {
                return;
            }

            PrepareToBuildChoose();
            
            // Nothing is chosen without a building, its prefab and a selection controller; the
            // previous choice is still cancelled by PrepareToBuildChoose.
            if (structure && structure.GetPrefab() && SelectionController)
            {
                BuildingManager.ChooseBuildingToBuild(structure);
                SelectionController.SetObjectToBuild(structure.GetPrefab(), structure.GetWidth(), structure.GetLength(), structure.GetPrimitiveColor(), true);
                RefreshStructureDetailsView(structure);
                WorldViewController.RangesHighlightController.RequestRefresh(true, true);
            }
        }

        private void RefreshStructureDetailsView(PCBuilding structure)
        {
            _UIController.StructureDetailsView4K?.Setup(structure);
        }

        /// <summary>
        /// Cancels any pending placement and scavenge selection before a new choice, and switches
        /// to the default view if another view is active.
        /// </summary>
        private void PrepareToBuildChoose()
        {
            SelectionController.CancelChoosedBuilding(false);
            DepositGroupSelectionController.CancelScavenge();
            
            if (!ViewDefault.Value.IsActiveView())
            {
                ViewDefault.Value.Show();
            }
        }

        /// <summary>
        /// Builds one category model per UI category from the union of tech-tree buildings and
        /// constructable buildings that have an asset; the HashSet removes buildings present in
        /// both sources. Each base building becomes one toolbar item holding up to three levels,
        /// with unlock callbacks attached.
        /// </summary>
        private void SetupBuildingCategories()
        {
            IEnumerable<PCBuildingUiCategoryAsset> categories = BuildingManager.BuildingCategoriesAssets.GetOrderedCategoriesByUiIndex();
            HashSet<PCBuilding> buildings = new HashSet<PCBuilding>(TechTreeManager.GetBuildingsToUnlockList());
            buildings.AddRange(BuildingManager.GetAllBuildings().Where(b => b.Value.Asset && b.Value.IsConstructable()).Select(b => b.Value));
            List<PCBuldingsCategoryModel> buildingsCategoryList = new List<PCBuldingsCategoryModel>();

            foreach (var category in categories)
            {
                PCBuldingsCategoryModel buildingsCategory = new PCBuldingsCategoryModel
                {
                    CategoryIcon = category.Sprite,
                    CategoryId = category.Data.ID,
                    CategoryNameKey = category.Data.NameKey,
                    CategoryDescriptionKey = category.Data.Description,
                    IsUnlocked = false
                };
                // Upgrades come after their bases, so their ids are listed before they are reached.
                var buildingsInCategory = buildings.Where(b => b != null && b.Category != null && b.Category.Id == category.Id)
                    .OrderBy(b => buildings.Any(o => o != null && o.Asset.Data.NextLevelBuildings.Contains(b.GetId()))).ToList();
                var toolbarItems = new List<PCBuldingToolbarItemModel>();
                // This list is shared by the whole category, so an upgrade found under any base is
                // skipped later.
                var lvl2IDs = new List<string>();
                foreach (var building in buildingsInCategory)
                {
                    if (!building.IsConstructable()) continue;
                    
                    // Each TryGetBuilding call overwrites these variables, so the item keeps the
                    // values left by the last call of each loop.
                    PCBuilding lvl2Building = null;
                    PCBuilding lvl3Building = null;
                    foreach (var nextLevelBuilding in building.Asset.Data.NextLevelBuildings)
                    {
                        if (BuildingManager.TryGetBuilding(nextLevelBuilding, out lvl2Building))
                        {
                            lvl2IDs.Add(nextLevelBuilding);
                            foreach (var nextLvl2Building in lvl2Building.Asset.Data.NextLevelBuildings)
                            {
                                if (BuildingManager.TryGetBuilding(nextLvl2Building, out lvl3Building))
                                {
                                    lvl2IDs.Add(nextLvl2Building);
                                }
                            }
                        }
                    }

                    // Example: A lists B, B lists C. A is reached first and adds B and C here, so
                    // B and C are skipped and A becomes one item with levels B and C.
                    if (lvl2IDs.Contains(building.GetId()))
                    {
                        continue;
                    }
                    
                    var bulidingToolbarItem = new PCBuldingToolbarItemModel
                    {
                        StructureInstanceLvl1 = building,
                        StructureInstanceLvl2 = lvl2Building,
                        StructureInstanceLvl3 = lvl3Building,
                        IsUnlocked = false
                    };

                    // The callbacks fire on a later unlock; an unlock of the base building unlocks
                    // both its category and its item.
                    building.NotifyOnUnlock(buildingsCategory.Unlock);
                    building.NotifyOnUnlock(bulidingToolbarItem.Unlock);

                    // Upgrade levels still locked behind a perk wait for their own unlock; levels
                    // already available are unlocked now and don't mark the item as new.
                    if (lvl2Building)
                    {
                        if (lvl2Building.IsPerkLocked())
                        {
                            lvl2Building.NotifyOnUnlock(bulidingToolbarItem.UnlockLvl2);
                        }
                        else
                        {
                            bulidingToolbarItem.UnlockLvl2(null);
                            bulidingToolbarItem.IsNewItem = false;
                        }
                    }

                    if (lvl3Building)
                    {
                        if (lvl3Building.IsPerkLocked())
                        {
                            lvl3Building.NotifyOnUnlock(bulidingToolbarItem.UnlockLvl3);
                        }
                        else
                        {
                            bulidingToolbarItem.UnlockLvl3(null);
                            bulidingToolbarItem.IsNewItem = false;
                        }
                    }

                    // A base building that is already available unlocks its item and category
                    // immediately, without a "new" badge.
                    if (!building.IsPerkLocked())
                    {
                        bulidingToolbarItem.Unlock(null);
                        bulidingToolbarItem.IsNewItem = false;
                        buildingsCategory.Unlock(null);
                    }

                    toolbarItems.Add(bulidingToolbarItem);
                }

                buildingsCategory.BuildingsInCategory = toolbarItems;
                // Must run after BuildingsInCategory is assigned.
                buildingsCategory.BindToUnlockBuildings();
                buildingsCategoryList.Add(buildingsCategory);
            }
            
            // Categories must be in CategoriesListViewModel before SetupRoadsCategories, because
            // roads look their categories up in that list.
            CategoriesListViewModel.Set(buildingsCategoryList);
            SetupRoadsCategories();

            BuldingsNewItemIndicatorViewModel.Set(buildingsCategoryList);
            RoadsNewItemIndicatorViewModel.Set(buildingsCategoryList);
            
            // Binding the model last means the view model gets the model only after all categories
            // and indicators are set up.
            ToolbarViewModel.Set(ToolbarModel);
        }

        /// <summary>
        /// Every road except the default one is added to the building category with its category
        /// ID; a road whose category isn't found is skipped inside AddRoadToCategory. The default
        /// road goes into a synthetic roads category added at the end of the list.
        /// </summary>
        private void SetupRoadsCategories()
        {    
            foreach(var road in LogisticManager.GetAllRoads().Values)
            {
                if (road == ToolbarViewModel.LogisticRoadToBuild)
                {
                    continue;
                }
                
                var category = CategoriesListViewModel.CategoriesList.FirstOrDefault(category => category.CategoryId == road.Category.Data.ID);
                AddRoadToCategory(road, category);
            }
           
            // This category has no CategoryId, so other code finds it by CategoryNameKeyForRoads.
            // It starts unlocked, so it shows even before its road unlocks.
            PCBuldingsCategoryModel categoryToolbarItem = new PCBuldingsCategoryModel
            {
                CategoryNameKey = ToolbarViewModel.CategoryNameKeyForRoads,
                CategoryDescriptionKey = LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_RoadButtonDescription,
                IsUnlocked = true,
                IsRoadCategory = true
            };
            AddRoadToCategory(ToolbarViewModel.LogisticRoadToBuild, categoryToolbarItem);
            CategoriesListViewModel.CategoriesList.Add(categoryToolbarItem);
            CategoriesListViewModel.CategoriesList.FirstOrDefault(category => category.CategoryNameKey == ToolbarViewModel.CategoryNameKeyForRoads)?.BuildingsInCategory.Reverse();
        }

        /// <summary>
        /// A null category makes this a no-op, so roads with no matching category never appear.
        /// </summary>
        private void AddRoadToCategory(PCLogisticRoad road, PCBuldingsCategoryModel categoryToExtend, bool isSmallIcon = false)
        {
            if (categoryToExtend == null)
            {
                return;
            }

            var toolbarItem = new PCBuldingToolbarItemModel
            {
                StructureInstanceLvl1 = road,
                IsUnlocked = false,
                IsSmallIcon = isSmallIcon
            };
            
            // Unlock callbacks are registered first; a road that isn't perk-locked unlocks its
            // item and category immediately.
            road.NotifyOnUnlock(toolbarItem.Unlock);
            road.NotifyOnUnlock(categoryToExtend.Unlock);

            if (!road.IsPerkLocked())
            {
                toolbarItem.Unlock(null);
                categoryToExtend.Unlock(null);
            }
         
            categoryToExtend.BuildingsInCategory.Add(toolbarItem);
            // Binds only the new item, because the category's other items are already bound.
            categoryToExtend.BindToUnlockBuilding(toolbarItem);
        }

        /// <summary>
        /// A background click closes the toolbar only when nothing is being placed or
        /// deconstructed, the toolbar isn't hovered but is open, the click didn't come from a
        /// Toggle* method, and neither the activation toggle nor any extra activation toggle is
        /// hovered.
        /// </summary>
        protected override void OnBackgroundClickAction()
        {
            var canCloseToolbar = !BuildingManager.ChosenBuildingToBuild && !LogisticManager.ChosenLogisticRoadToBuild && !SelectionController.RoadDeconstructionMode && !IsHovered && ToolbarModel.BuildingsToolbarEnabled && !ForcedToggle;
            if (canCloseToolbar)
            {
                if (!ActivationToggle || !ActivationToggle.IsHover)
                {
                    if (!AnyAdditionalActivationToggleHovered)
                    {
                        CloseBuildingToolbar();
                    }
                }
            }
            // ForcedToggle is cleared after every background click, so it blocks only the one
            // click that follows a Toggle* call.
            if (ForcedToggle)
            {
                ForcedToggle = false;
            }
        }
        
        /// <summary>
        /// Tints every placed instance of the building with a fixed emission colour and the
        /// Selected interaction colour; instances without a world-view structure are skipped.
        /// </summary>
        public void OnHighlightBuildingInstances(PCBuilding building)
        {
            if (building != null)
            {
                UnityEngine.Color emission = new UnityEngine.Color(0.1f, 0.1f, 0.05f, 1f);
                foreach (PCBuildingInstance instance in building.BuildingInstances)
                {
                    var structureHelper = instance.ProvideStructureInstance.WorldViewStructureHelperObject;
                    if (structureHelper != null && structureHelper is PCWorldViewStructure worldViewStructureHelper)
                    {
                        worldViewStructureHelper.UpdateRenderersEmission(true, emission);
                        worldViewStructureHelper.SetInteractionMeshColor(PCWorldViewController.EInteractionState.Selected);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes OnHighlightBuildingInstances: emission off with black, interaction colour back to
        /// Default.
        /// </summary>
        public void OnStopHighlightingBuildingInstances(PCBuilding building)
        {
            if (building != null)
            {
                foreach (PCBuildingInstance instance in building.BuildingInstances)
                {
                    var structureHelper = instance.ProvideStructureInstance.WorldViewStructureHelperObject;
                    if (structureHelper != null && structureHelper is PCWorldViewStructure worldViewStructureHelper)
                    {
                        worldViewStructureHelper.UpdateRenderersEmission(false, UnityEngine.Color.black);
                        worldViewStructureHelper.SetInteractionMeshColor(PCWorldViewController.EInteractionState.Default);
                    }
                }
            }
        }
    }
}
