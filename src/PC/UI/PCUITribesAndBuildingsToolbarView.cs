/*
 * Builds the building and road toolbar models and switches the screen between a tribes toolbar and
 * a buildings toolbar. It turns toolbar clicks and controller buttons into build, road and
 * road-deconstruction choices on the selection controller. Initialize must run first: it stores
 * the UI controller, builds categories from the building, tech tree and logistic managers, then
 * hooks handlers to view, selection, storage-count and input events. The shared ToolbarModel holds
 * which toolbar is shown, whether the buildings toolbar can be opened, whether any storage exists,
 * and the selected category. The ForcedToggle flag lets a selection made from code survive the
 * next background click.
 */
using Junkhive.Audio;
using PC.Citizens;
using PC.Logistics;
using PC.TechTree;
using PC.TerrainGrid;
using PC.UI;
using PC.ViewModels;
using PC.WorldView;
using Rewired;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VM;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    public class PCUITribesAndBuildingsToolbarView : PCUIViewExpanded
    {
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private PCLogisticManager LogisticManager;
        [Inject] private PCTechTreeManager TechTreeManager;
        [InjectOptional] protected PCTerrainGridSelectionController SelectionController;
        /// <summary>
        /// Resolved lazily; PrepareToBuildChoose shows this default view when it is not the active
        /// one.
        /// </summary>
        [Inject(Id = EViewType.Default)] private LazyInject<IView> ViewDefault;
        [InjectOptional] protected PCDepositGroupSelectionController DepositGroupSelectionController;
        PCUIController _UIController;
        [InjectOptional] protected PCWorldViewController WorldViewController;

        #region Models

        [SerializeField] public PCToolbarTribesAndBuildingsViewModel ToolbarViewModel;
        [SerializeField] public PCLeaderCommentHintViewModel CommentHintViewModel;
        [SerializeField] public PCBuildingCategoriesListViewModel CategoriesListViewModel;
        [SerializeField] public PCBuldingsNewItemIndicatorViewModel BuldingsNewItemIndicatorViewModel;
        /// <summary>
        /// The one toolbar state object: every visibility, interactable and selected-category
        /// change below is written here, and SetupBuildingCategories hands it to ToolbarViewModel
        /// at its end.
        /// </summary>
        private PCToolbarTribesAndBuildingsModel ToolbarModel = new PCToolbarTribesAndBuildingsModel();

        #endregion

        #region Events   
               
        /// <summary>
        /// Raised by ResetToolbarToTribes; the listeners are assigned on the component, not in this
        /// code.
        /// </summary>
        public UnityEvent ShowTribesToolbarEvent;
        
        [SerializeField]
        public ToggleGroup CategoryToggleGroup, BuildingsToggleGroup;
        [SerializeField] public Toggle BuildingCategoryToggle;
        [Inject] PCUITribesInfoAndRelationsView TribesInfoAndRelationsView;
        [Inject] private PCCitizenManager CitizenManager;

        [SerializeField]
        private PCCoreEventTribeParameter OpenTribeInfoWindow;

        [SerializeField] private VMEventVoid OpenTribeRelations;
        [SerializeField] private VMEventVoid OpenChangeLeader;
        [SerializeField] private VMEventVoid CloseTribeInfoWindow;

        #endregion

        /// <summary>
        /// Set by ToggleToolbarOnBuildingCategory and ToggleToolbarOnBuilding and cleared by the
        /// next OnBackgroundClickAction, so that one click does not send the toolbar back to
        /// tribes.
        /// </summary>
        bool ForcedToggle = false;
        
        /// <summary>
        /// Captured in BuildingToggleClicked and given back to the EventSystem by
        /// ResetBuildingToggles, so a controller user returns to the toggle they last pressed.
        /// </summary>
        GameObject PreviouslySelectedBuildingToggle = null;

        /// <summary>
        /// Categories are built before the storage check so the toolbar view model is set up by the
        /// time the interactable flag is first computed.
        /// </summary>
        public void Initialize(PCUIController uIController)
        {
            _UIController = uIController;
            SetupBuildingCategories();
            CommentHintViewModel.Set();
            // The argument is never read, so null is fine; with no storage this locks the
            // buildings toolbar at start, and with storage the model keeps its default values.
            CheckForStorageAndDisableBuildingsToggle(null);

            // Each handler is removed before it is added, so calling Initialize again leaves one
            // subscription per event instead of two.
            TribesInfoAndRelationsView.EventViewShown -= DisableBuildingsToggle;
            TribesInfoAndRelationsView.EventViewShown += DisableBuildingsToggle;

            TribesInfoAndRelationsView.EventViewHidden -= EnableBuildingsToggle;
            TribesInfoAndRelationsView.EventViewHidden += EnableBuildingsToggle;

            SelectionController.BuildingCanceled -= ResetBuildingToggles;
            SelectionController.BuildingCanceled += ResetBuildingToggles;

            SelectionController.RoadDeconstructionModeCanceled -= ResetBuildingToggles;
            SelectionController.RoadDeconstructionModeCanceled += ResetBuildingToggles;

            BuildingManager.GetState().CreatedStructures.EventNonSerializedStorageInstancesCountChanged -= EnableOrDisableBuildingsToggleBasedOnStorageNumber;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedStorageInstancesCountChanged += EnableOrDisableBuildingsToggleBasedOnStorageNumber;

            InputManager.EventUICancelLongPress -= ResetToolbarToTribes;
            InputManager.EventUICancelLongPress += ResetToolbarToTribes;

            InputManager.ToggleBuildingsToolbarButtonDown -= HandleBuildingsToolbarButtonDown;
            InputManager.ToggleBuildingsToolbarButtonDown += HandleBuildingsToolbarButtonDown;

            InputManager.EventToggleClanSummaryButtonDown -= OnToggleClanSummaryButtonDown;
            InputManager.EventToggleClanSummaryButtonDown += OnToggleClanSummaryButtonDown;

            InputManager.EventToggleClanRelationsButtonDown -= OnToggleClanRelationsButtonDown;
            InputManager.EventToggleClanRelationsButtonDown += OnToggleClanRelationsButtonDown;

            InputManager.EventToggleChangeLeaderButtonDown -= OnToggleChangeLeaderButtonDown;
            InputManager.EventToggleChangeLeaderButtonDown += OnToggleChangeLeaderButtonDown;
        }

        /// <summary>
        /// Driven by the storage-count event. For example, a count of 3 sets both flags true, while
        /// 0 locks the toolbar and clears AnyStorageAvailable. A positive count unlocks even while
        /// the tribe info view is shown.
        /// </summary>
        private void EnableOrDisableBuildingsToggleBasedOnStorageNumber(int storageInGameCount)
        {
            if (storageInGameCount > 0)
            {
                ToolbarModel.BuildingsToolbarInteractable = true;
                ToolbarModel.AnyStorageAvailable = true;
            }
            else
            {
                DisableBuildingsToggle();
                ToolbarModel.AnyStorageAvailable = false;
            }
        }

        void CheckForStorageAndDisableBuildingsToggle(PCBuildingInstance buildingInstance)
        {
            if (BuildingManager.GetState().CreatedStructures.StorageBuildingInstances.Count == 0)
            {
                DisableBuildingsToggle();
                ToolbarModel.AnyStorageAvailable = false;
            }
        }

        private void DisableBuildingsToggle()
        {
            ToolbarModel.BuildingsToolbarInteractable = false;
        }

        /// <summary>
        /// Unlocks only when at least one storage exists, so hiding the tribe info view with no
        /// storage keeps the buildings toolbar locked.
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
        /// Passing true locks the toolbar; passing false unlocks it only under
        /// EnableBuildingsToggle's storage rule.
        /// </summary>
        public void ChangeBuildingsToggleInteractableOnEventShownIfPossible(bool active)
        {
            if (active) DisableBuildingsToggle();
            else EnableBuildingsToggle();
        }

        /// <summary>
        /// The first return ignores a toggle's off callback and the second ignores a repeat show.
        /// Turning off all category toggles closes any open category before the toolbars swap.
        /// </summary>
        public void ShowTribesToolbar(bool active)
        {
            if(active == false) return;
            if(ToolbarModel.TribesToolbarEnabled == true) return;
            
            CategoryToggleGroup.SetAllTogglesOff();
            ToolbarModel.TribesToolbarEnabled = true;
            ToolbarModel.BuildingsToolbarEnabled = false;
        }
        
        public void ShowBuildingsToolbar(bool active)
        {
            if(active == false) return;
            if(ToolbarModel.BuildingsToolbarEnabled == true) return;
            
            CategoryToggleGroup.SetAllTogglesOff();
            ToolbarModel.TribesToolbarEnabled = false;
            ToolbarModel.BuildingsToolbarEnabled = true;            
        }

        /// <summary>
        /// A controller button flips between the two toolbars. Opening buildings moves region focus
        /// to its first view and switches on the category toggle; a second press goes back to
        /// tribes. When the toolbar is locked, nothing happens.
        /// </summary>
        private void HandleBuildingsToolbarButtonDown()
        {
            if(ToolbarModel.BuildingsToolbarInteractable == false) return;
            
            if(ToolbarModel.BuildingsToolbarEnabled == false)
            {
                ShowBuildingsToolbar(true);
                GetComponent<PCUIRegion>().EnterRegionInFirstView();
                BuildingCategoryToggle.isOn = true;
            }
            else
            {
                ShowTribesToolbar(true);
            }
        }

        /// <summary>
        /// Marks each building item in the category as active before storing it as the selected
        /// category; CategoryToggled clears those flags again on the next category change.
        /// </summary>
        public void SetupBuildingsForCategory(PCBuldingsCategoryModel category)
        {
            foreach (var building in category.BuildingsInCategory)
            {
                building.IsActiveInCategory = true;
            }

            ToolbarModel.SelectedCategory = category;
        }

        /// <summary>
        /// ForcedToggle is raised before any toggle changes so the following background click does
        /// not undo the selection. An unknown id finds no category and the null-conditional call is
        /// skipped.
        /// </summary>
        public void ToggleToolbarOnBuildingCategory(string categoryId)
        {
            ForcedToggle = true;
            if (BuildingCategoryToggle.isOn == false)
            {
                BuildingCategoryToggle.isOn = true;
            }

            var category = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId == categoryId);
            category?.InvokeForceToggleCategory();
        }
        
        /// <summary>
        /// The provider is asked for a building first and a road only if there is no building. For
        /// example, a road provider yields the road's category and archetype, and the item holding
        /// that archetype is then forced on.
        /// </summary>
        public void ToggleToolbarOnBuilding(IStructureDetailsProvider structureDetailsProvider)
        {
            ForcedToggle = true;
            if (BuildingCategoryToggle.isOn == false)
            {
                BuildingCategoryToggle.isOn = true;
            }

            PCBuldingsCategoryModel category = null;
            IBuildableArchetype archetype = null;

            var building = structureDetailsProvider.ProvideBuilding;
            if (building)
            {
                category = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId == building.Category.Id);
                archetype = building;
            }
            else
            {
                var road = structureDetailsProvider.ProvideRoad;
                if (road)
                {
                    category = CategoriesListViewModel.CategoriesList.FirstOrDefault(c => c.CategoryId == road.Category.Id);
                    archetype = road;
                }
            }
            category?.InvokeForceToggleCategory();

            var buildingModel = ToolbarModel.BuildingsList.FirstOrDefault(c => c.ContainsArchetype(archetype));
            buildingModel?.InvokeForceToggleBuilding();
        }

        public void ResetToolbarToTribes()
        {
            ShowTribesToolbarEvent?.Invoke();
        }

        /// <summary>
        /// The true argument makes each switched-off toggle fire its value callback, which can
        /// reach BuildingToggled(false). With a controller, focus goes back to this region and to
        /// the toggle saved in PreviouslySelectedBuildingToggle.
        /// </summary>
        public void ResetBuildingToggles()
        {
            this.BuildingsToggleGroup.SetAllTogglesOff(true);
            if (InputManager.IsJoystick == true)
            {
                var buildingListRegion = GetComponent<PCUIRegion>();
                if (buildingListRegion)
                {
                    buildingListRegion.EnterRegionInFirstView();
                    EventSystem.current.SetSelectedGameObject(PreviouslySelectedBuildingToggle);
                }
            }
        }

        /// <summary>
        /// Without a selected category this does nothing. Otherwise the old category's items are
        /// deactivated and building toggles reset; the selection is cleared only when the toggle
        /// turned off.
        /// </summary>
        public void CategoryToggled(bool active)
        {
            if (ToolbarModel.SelectedCategory == null) return;
            
            foreach (var building in ToolbarModel.SelectedCategory.BuildingsInCategory)
            {
                building.IsActiveInCategory = false;
            }

            ResetBuildingToggles();

            if (active == false)
            {
                ToolbarModel.SelectedCategory = null;
            }
        }
        
        /// <summary>
        /// Road deconstruction is cancelled and the focused toggle saved before dispatch. The
        /// provider is checked as a building, then as a road; any other type does nothing.
        /// </summary>
        public void BuildingToggleClicked(IStructureDetailsProvider buildingModel)
        {
            SelectionController.CancelRoadDeconstructionMode();
            PreviouslySelectedBuildingToggle = EventSystem.current.currentSelectedGameObject;
            
            var structure = buildingModel as PCBuilding;
            if (structure)
            {
                ExecuteBuildingProcess(structure);
                return;
            }
            
            var road = buildingModel as PCLogisticRoad;
            if (road)
            {
                ExecuteRoadBuildProcess(road);
                return;
            }
        }
        
        /// <summary>
        /// Only the off transition matters. With a controller and no cancel mode, switching off
        /// confirms construction of the current choice; otherwise the choice is cancelled.
        /// </summary>
        public void BuildingToggled(bool active)
        {
            if (!active)
            {
                if (InputManager.IsJoystick == true && InputManager.IsCancelAnyMode == false)
                    SelectionController.ConstructBuilding();
                else
                {
                    CancelBuildingOrRoad();
                }
            }
        }

        /// <summary>
        /// Cancels only when a building or road is actually chosen, so switching off an unused
        /// toggle has no effect on the selection controller.
        /// </summary>
        void CancelBuildingOrRoad()
        {
            if (BuildingManager.ChosenBuildingToBuild != null || LogisticManager.ChosenLogisticRoadToBuild != null)
            {
                SelectionController.CancelChoosedBuilding(false);
            }
        }

        /// <summary>
        /// Any chosen building or road is cancelled first, so deconstruction mode never runs
        /// alongside a placement.
        /// </summary>
        public void RoadDeconstructionToggleClick(bool isOn)
        {
            SelectionController.CancelChoosedBuilding(false);
            SelectionController.SetRoadDeconstructionMode(isOn);
        }
        
        void ExecuteRoadBuildProcess(PCLogisticRoad roadToBuild)
        {
            SelectionController.CancelRoadDeconstructionMode();
            TryChooseRoadToBuild(roadToBuild);
        }

        /// <summary>
        /// PrepareToBuildChoose runs before the checks, so an earlier choice is cancelled even when
        /// this road has no prefab and nothing new is chosen.
        /// </summary>
        void TryChooseRoadToBuild(PCLogisticRoad road)
        {
            PrepareToBuildChoose();
            
            if (road && road.Asset.Prefab && SelectionController)
            {
                SelectionController.ForceClearMaterialsForBuilds();
                LogisticManager.ChooseRoadToBuild(road);
                SelectionController.SetObjectToBuild(road.Asset.Prefab, road.GetWidth(), road.GetLength(), road.Asset.PrimitiveColor, true);
                ShowRoadDetailsView(road);
                WorldViewController.RangesHighlightController.RequestRefresh();
            }
        }

        void ShowRoadDetailsView(PCLogisticRoad road)
        {
            _UIController.StructureDetailsView4K?.Setup(road);
        }

        /// <summary>
        /// With a controller, a first press on a building chooses it and marks the joystick as
        /// ready. Pressing the same building again builds. For example, A chosen and B pressed
        /// chooses B; pressing B again calls ConstructBuilding.
        /// </summary>
        void ExecuteBuildingProcess(PCBuilding structureToBuild)
        {
            if (InputManager.IsJoystick == true)
            {
                if((BuildingManager.ChosenBuildingToBuild == null || BuildingManager.ChosenBuildingToBuild != structureToBuild))
                {
                    InputManager.JoystickIsPreparedToBuild = true;
                    TryChooseStructureToBuild(structureToBuild);
                }
                else if(BuildingManager.ChosenBuildingToBuild == structureToBuild)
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
        /// Returning when the structure is already chosen keeps the current placement, so a mouse
        /// click on the active item does not restart it.
        /// </summary>
        public void TryChooseStructureToBuild(PCBuilding structure)
        {
            if(BuildingManager.ChosenBuildingToBuild == structure) return;
            
            PrepareToBuildChoose();
            
            if (structure && structure.GetPrefab() && SelectionController)
            {
                BuildingManager.ChooseBuildingToBuild(structure);
                SelectionController.SetObjectToBuild(structure.GetPrefab(), structure.GetWidth(), structure.GetLength(), structure.GetPrimitiveColor(), true);
                RefreshStructureDetailsView(structure);
                WorldViewController.RangesHighlightController.RequestRefresh();
            }
        }
        
        void RefreshStructureDetailsView(PCBuilding structure)
        {
            _UIController.StructureDetailsView4K?.Setup(structure);
        }

        /// <summary>
        /// Clears any chosen structure and any scavenge selection, then makes sure the default view
        /// is showing before a new placement starts.
        /// </summary>
        void PrepareToBuildChoose()
        {
            SelectionController.CancelChoosedBuilding(false);
            DepositGroupSelectionController.CancelScavenge();
            if(ViewDefault.Value.IsActiveView() == false) ViewDefault.Value.Show();
        }
        
        /// <summary>
        /// The building pool joins the tech tree's buildings to unlock with every constructable
        /// building that has an asset. The HashSet keeps a building found in both sources once.
        /// </summary>
        void SetupBuildingCategories()
        {
            var categoriesAssets = BuildingManager.BuildingCategoriesAssets.GetOrderedCategoriesByUiIndex();
            var buildings = new HashSet<PCBuilding>(TechTreeManager.GetBuildingsToUnlockList());
            buildings.AddRange(BuildingManager.GetAllBuildings().Where(b => b.Value.Asset && b.Value.IsConstructable()).Select(b => b.Value));
            var finalCategories = new List<PCBuldingsCategoryModel>();

            foreach (var category in categoriesAssets)
            {
                var newCategory = new PCBuldingsCategoryModel
                {
                    CategoryIcon = category.Sprite,
                    CategoryId = category.Data.ID,
                    CategoryNameKey = category.Data.NameKey,
                    CategoryDescriptionKey = category.Data.Description,
                    IsUnlocked = false,
                };

                // The sort key is whether another pooled building lists this one as a next level:
                // false sorts before true. OrderBy is stable, so bases keep their order. For
                // example, if A lists B, B moves after A.
                var buildingsInCategory = buildings
                    .Where(b =>  b != null && b.Category != null && b.Category.Id == category.Id)
                    .OrderBy(b => buildings.Any(o => o != null && o.Asset.Data.NextLevelBuildings.Contains(b.GetId()))).ToList();
                var buldingsInCategoryModelsList = new List<PCBuldingToolbarItemModel>();
                // Created once per category, so ignored upgrade ids never carry over into another
                // category.
                List<string> buildingsToIgnore = new List<string>();

                foreach (var building in buildingsInCategory)
                {
                    if (building.IsConstructable())
                    {
                        // Only two upgrade steps are walked: ids found at the first and second
                        // depth both go into the ignore list, and the last matches found fill the
                        // item's level 2 and 3 slots.
                        PCBuilding structureLevel2 = null;
                        PCBuilding structureLevel3 = null;

                        foreach (var nextLevelId in building.Asset.Data.NextLevelBuildings)
                        {
                            if (BuildingManager.TryGetBuilding(nextLevelId, out structureLevel2))
                            {
                                buildingsToIgnore.Add(nextLevelId);

                                foreach (var nextLevelId2 in structureLevel2.Asset.Data.NextLevelBuildings)
                                {
                                    if (BuildingManager.TryGetBuilding(nextLevelId2, out structureLevel3))
                                    {
                                        buildingsToIgnore.Add(nextLevelId2);
                                    }
                                }
                            }
                        }

                        // The ignore list is filled from buildings handled earlier in this
                        // category; upgrades are ordered after their bases, so they are skipped.
                        if (buildingsToIgnore.Contains(building.GetId()))
                        {
                            // A skipped upgrade gets no item of its own; it appears only in the
                            // level slot of its base building.
                            continue;
                        }

                        var buildingModel = new PCBuldingToolbarItemModel
                        {
                            StructureInstanceLvl1 = building,
                            StructureInstanceLvl2 = structureLevel2,
                            StructureInstanceLvl3 = structureLevel3,
                            IsUnlocked = false
                        };

                        // Both the category and the item subscribe to the base building's unlock,
                        // so unlocking it later reveals both.
                        building.NotifyOnUnlock(newCategory.Unlock);
                        building.NotifyOnUnlock(buildingModel.Unlock);
                        if (structureLevel2)
                        {
                            // A perk-locked upgrade waits for its own unlock. Otherwise it is
                            // unlocked now and IsNewItem is cleared, so items available from the
                            // start show no new-item marker.
                            if (structureLevel2.IsPerkLocked())
                            {
                                structureLevel2.NotifyOnUnlock(buildingModel.UnlockLvl2);
                            }
                            else
                            {
                                buildingModel.UnlockLvl2(null);
                                buildingModel.IsNewItem = false;
                            }
                        }

                        if (structureLevel3)
                        {
                            if (structureLevel3.IsPerkLocked())
                            {
                                structureLevel3.NotifyOnUnlock(buildingModel.UnlockLvl3);
                            }
                            else
                            {
                                buildingModel.UnlockLvl3(null);
                                buildingModel.IsNewItem = false;
                            }
                        }

                        // A base that is not perk-locked unlocks its item and its category
                        // immediately, also with no new-item marker.
                        if (!building.IsPerkLocked())
                        {
                            buildingModel.Unlock();
                            buildingModel.IsNewItem = false;
                            newCategory.Unlock();
                        }
                        buldingsInCategoryModelsList.Add(buildingModel);
                    }
                }

                newCategory.BuildingsInCategory = buldingsInCategoryModelsList;
                
                // Bound only after BuildingsInCategory is assigned, since the binding works on
                // that list.
                newCategory.BindToUnlockBuildings();
                finalCategories.Add(newCategory);
            }
            
            // Categories reach the view models before SetupRoadsCategories, which adds road items
            // to the entries in CategoriesList.
            CategoriesListViewModel.Set(finalCategories);
            BuldingsNewItemIndicatorViewModel.Set(finalCategories);
            
            SetupRoadsCategories();

            // REVERSING ROADS ORDER
            CategoriesListViewModel.CategoriesList.FirstOrDefault(category => category.CategoryNameKey == ToolbarViewModel.CategoryNameKeyForRoads)?.BuildingsInCategory.Reverse();

            // Handed over last, after the building and road categories are complete.
            ToolbarViewModel.Set(ToolbarModel);
        }

        /// <summary>
        /// Roads are matched to categories by name, not by id. A road whose category name matches
        /// none is skipped entirely. Each road is appended and bound on its own because its
        /// category was already bound in SetupBuildingCategories.
        /// </summary>
        void SetupRoadsCategories()
        {
            foreach (var road in LogisticManager.GetAllRoads().Values)
            {
                var roadModel = new PCBuldingToolbarItemModel
                {
                    StructureInstanceLvl1 = road,
                    IsUnlocked = false
                };

                var category =
                    CategoriesListViewModel.CategoriesList.FirstOrDefault(category => category.CategoryName ==  road.Category.Data.Name);

                if (category != null)
                {
                    road.NotifyOnUnlock(roadModel.Unlock);
                    road.NotifyOnUnlock(category.Unlock);
                    // A road that is not perk-locked unlocks its item and category at once;
                    // otherwise it waits on its NotifyOnUnlock callbacks.
                    if (!road.IsPerkLocked())
                    {
                        roadModel.Unlock();
                        category.Unlock();
                    }
                    category.BuildingsInCategory.Add(roadModel);
                    category.BindToUnlockBuilding(roadModel);
                }
            }
        }

        private void OnToggleClanSummaryButtonDown()
        {
            // Always opens the info window for the default tribe from the citizen manager.
            OpenTribeInfoWindow?.Invoke(CitizenManager.GetDefaultTribe());
        }

        private void OnToggleClanRelationsButtonDown()
        {
            // Needs at least two active tribes. For example, with one active tribe, the button
            // does nothing.
            if (CitizenManager.GetTribes().Count(t => t.IsActive()) < 2)
            {
                return;
            }
            OpenTribeRelations?.Invoke();
        }

        private void OnToggleChangeLeaderButtonDown()
        {
            OpenChangeLeader?.Invoke();
        }

        /// <summary>
        /// Returns to tribes only when nothing is chosen, road deconstruction is off, the pointer
        /// is not over the view, the buildings toolbar is shown, and no forced toggle is pending.
        /// </summary>
        protected override void OnBackgroundClickAction()
        {
            if (!BuildingManager.ChosenBuildingToBuild && 
                !LogisticManager.ChosenLogisticRoadToBuild && 
                !SelectionController.RoadDeconstructionMode &&
                !IsHovered &&
                ToolbarModel.BuildingsToolbarEnabled &&
                !ForcedToggle)
            {
                ResetToolbarToTribes();
            }

            // Clearing after the check means a forced toggle protects exactly one background
            // click.
            if (ForcedToggle)
            {
                ForcedToggle = false;
            }
        }
    }
}
