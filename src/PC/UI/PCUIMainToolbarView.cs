/*
 * Builds and drives the main build toolbar: a tree of toggles with a structures root that opens
 * category groups of building and road toggles, and a scavenge root that reuses a serialized
 * group. Initialize builds the tree once and subscribes to the selection controller, the tech and
 * law tree views, category unlocks and input; Refresh destroys the tree and builds it again
 * through the same Set path. Toggle callbacks find their building or road through dictionaries
 * keyed by the created toggle, then hand the prefab, size and colour to the selection controller
 * for placement. The cancel button acts according to a selection state computed from how many
 * groups and toggles are selected. The tech and law tree toggles open and close their views, and
 * the views' ToggleView events set the toggles back.
 */
using Newtonsoft.Json;
using PC.Extensions;
using PC.Logistics;
using PC.ViewModels;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using VM;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    public class PCUIMainToolbarView : PCUISelectableTree
    {
        /// <summary>
        /// The localized text is fetched again on every read, so the deconstruction button gets
        /// whatever the current translation is when it is created.
        /// </summary>
        private string RoadDeconstructionTooltip => LocalizationStaticKeys.BUILDINGPANEL_Road_Deconstruction.GetTranslationFromId(null, true, null);
        [InjectOptional] protected PC.TerrainGrid.PCTerrainGridSelectionController SelectionController;
        [InjectOptional] protected PC.TerrainGrid.PCDepositGroupSelectionController DepositGroupSelectionController;
        [InjectOptional] protected PC.WorldView.PCWorldViewController WorldViewController;
        [Inject] protected PCUIBasicIconsVisualDefinition VisualDefinition;
        [Inject] private PCLogisticManager LogisticManager;
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private TechTree.PCTechTreeManager TechTreeManager;
        [Inject] private PCUITechTreeManager TechTreeView;
        [Inject] private PCUILawTreeManager LawTreeView;
        [Inject] private VM.VMFixedTooltipController TooltipController;
        [Inject(Id = EViewType.Default)] private LazyInject<IView> ViewDefault;
        [SerializeField] private PCUIController UIController;

        [SerializeField] private PCUISelectableObject TechTreeViewSelectable;
        /// <summary>
        /// Holds one tree button for each non-law category, because CreateTechTreeSelectable runs
        /// once per category. The list lets view events update every copy and lets
        /// SetupStructuresGroup move each copy to the end of its group.
        /// </summary>
        private List<PCUISelectableObject> TechTreeViewSelectables = new List<PCUISelectableObject>();

        [SerializeField] private PCUISelectableObject LawTreeSelectable;
        /// <summary>
        /// Assigned only when a category with ID "Law" is created and no arch test controller
        /// exists.
        /// </summary>
        private PCUISelectableObject LawTreeSelectableInstance;

        [SerializeField] private PCUISelectableObject StructureSelectable;

        [SerializeField] private PCUITooltipContentStructureDetails StructureTooltipContent;

        [SerializeField] protected PCUIMainToolbarScavengeView FunctionGroupPrefab;

        /// <summary>
        /// The child group of the structures root, and the parent content for every category
        /// toggle. SetupScavengeGroup also receives it, so it must exist before that call.
        /// </summary>
        [HideInInspector] public PCUISelectableGroup CategoryGroup;
        /// <summary>
        /// Assigned by CreateCategory for a logistic category. If more than one category is
        /// logistic, the last one created wins, and the deconstruction button goes there.
        /// </summary>
        private PCUISelectableGroup LogisticCategoryGroup;
        private PCUISelectableObject StructuresRootSelectable;
        private PCUISelectableObject ScavengeRootSelectable;

        [SerializeField] private PCUISelectableObject SpawnWatchmanSelectablePrefab;
        private PCUISelectableObject SpawnWatchmanSelectable;

        /// <summary>
        /// Setup replaces both lists. Groups[0] is always CategoryGroup and Selectables[0] is
        /// always the structures root, because SetupStructuresGroup adds them before anything else.
        /// </summary>
        [SerializeField] private List<PCUISelectableGroup> Groups;
        [SerializeField] private List<PCUISelectableObject> Selectables;

        /// <summary>
        /// SelectChoosedCategory sets this flag, and the next background click clears it. That
        /// click then skips ResetSelection, so the category just opened by a hyperlink is not
        /// closed at once.
        /// </summary>
        private bool HyperlinkActivation = false;

        private Dictionary<PCBuildingUiCategoryAsset, PCUISelectableGroup> SelectableGroupByBuildingCategory = new Dictionary<PCBuildingUiCategoryAsset, PCUISelectableGroup>();
        private Dictionary<PCBuildingUiCategoryAsset, PCUISelectableObject> SelectableObjectByBuildingCategory = new Dictionary<PCBuildingUiCategoryAsset, PCUISelectableObject>();
        /// <summary>
        /// The keys are the created toggles. SelectBuilding and SelectRoad look these dictionaries
        /// up in reverse by scanning the values.
        /// </summary>
        private Dictionary<PCUIBasicToggle, PCBuilding> BuildingBySelectableObject = new Dictionary<PCUIBasicToggle, PCBuilding>();
        private Dictionary<PCUIBasicToggle, PCLogisticRoad> RoadBySelectableObject = new Dictionary<PCUIBasicToggle, PCLogisticRoad>();

        /// <summary>
        /// Reads the structures root, since Setup adds it first. First() throws if the list is
        /// empty.
        /// </summary>
        public bool IsToggled => Selectables.First().Selected;

        /// <summary>
        /// The state comes only from counts. With 0 selected groups and 2 selected toggles, or 1
        /// group and 3 toggles, the state is DuringBuilding. With 1 group and 2 toggles, the first
        /// test fails and the state is BuildingFocused. Because the 0-group, 2-toggle case is
        /// caught first, BuildingFocused always means at least one group is selected. Every other
        /// combination gives None.
        /// </summary>
        private ESelectionState SelectionState
        {
            get
            {
                var selectedGroups = Groups.Where(a => a.Selected).ToList();
                var selectedSelectables = Selectables.Where(a => a.Selected).ToList();
                if ((selectedGroups.Count == 0 && selectedSelectables.Count == 2) || (selectedGroups.Count == 1 && selectedSelectables.Count == 3))
                {
                    return ESelectionState.DuringBuilding;
                }

                if (selectedSelectables.Count == 2)
                {
                    return ESelectionState.BuildingFocused;
                }

                return ESelectionState.None;
            }
        }

        private enum ESelectionState
        {
            None,
            BuildingFocused,
            DuringBuilding,
        }

        /// <summary>
        /// Set must run before anything reads CategoryGroup, because CategoryGroup is created
        /// inside it. The root group is hidden again only after the tree and its handlers are in
        /// place.
        /// </summary>
        public void Initialize(PCUIController uiController)
        {
            UIController = uiController;

            Set();
            CategoryGroup.ParentSelectable.FocusChildGroupOfSelectableTree();

            // A placement or deconstruction that ends in the world also clears the active toolbar
            // toggle. The DeselectCurrentToggle override below also hides the simple tooltip.
            SelectionController.BuildingCanceled += DeselectCurrentToggle;
            SelectionController.RoadDeconstructionModeCanceled += DeselectCurrentToggle;

            // These keep the toolbar's tree buttons in step when the views are opened or closed
            // from elsewhere.
            TechTreeView.ToggleView += TechTreeViewToggleWithoutNotify;
            LawTreeView.ToggleView += LawTreeViewToggleWithoutNotify;

            // OnBuildingCategoryUnlocked removes this handler once no locked categories remain.
            BuildingManager.GetState().EventBuildingCategoryUnlocked += OnBuildingCategoryUnlocked;

            VMDebug.Try(gameObject, nameof(InputManager), (Action)(() =>
            {
                // Each handler is removed before it is added, so calling Initialize again does not
                // subscribe it twice. Setup guards ToggleBuildingPanel the same way.
                InputManager.UICancelButtonDown -= CancelChosenBuilding;
                InputManager.UICancelButtonDown += CancelChosenBuilding;
                // The cancel button both runs the toolbar's cancel logic and shows the default
                // view. Reading Value resolves the lazy injection at this point.
                InputManager.UICancelButtonDown -= ViewDefault.Value.Show;
                InputManager.UICancelButtonDown += ViewDefault.Value.Show;
                InputManager.NonZeroUIVertical -= InputManagerOnNonZeroUiVertical;
                InputManager.NonZeroUIVertical += InputManagerOnNonZeroUiVertical;
            }));

            VMDebug.Try(gameObject, nameof(StructureTooltipContent), (Action)(() =>
            {
                StructureTooltipContent.Initialize();
            }));

            // The tree is built while the root group's active state is left as it is, and the
            // group is hidden at the end. Refresh follows the same pattern, but it activates the
            // group first.
            RootGroup.gameObject.SetActive(false);
        }

        public void Refresh()
        {
            RootGroup.gameObject.SetActive(true);

            // The previous selectables and groups are removed right away, so the root group does
            // not find the old root toggles again, and the lookups are cleared before the rebuild.
            // The scavenge group is the serialized instance and is reused.
            foreach (var selectable in Selectables)
            {
                DestroyImmediate(selectable.gameObject);
            }

            foreach (var group in Groups.Where(group => group != FunctionGroupPrefab))
            {
                DestroyImmediate(group.gameObject);
            }

            RootGroup.Selectables.Clear();
            SelectableGroupByBuildingCategory.Clear();
            SelectableObjectByBuildingCategory.Clear();
            BuildingBySelectableObject.Clear();
            RoadBySelectableObject.Clear();
            TechTreeViewSelectables.Clear();
            // This is reset so a rebuild with no logistic category does not attach the
            // deconstruction button to a group that was just destroyed.
            LogisticCategoryGroup = null;

            Set();
            CategoryGroup.ParentSelectable.FocusChildGroupOfSelectableTree();

            RootGroup.gameObject.SetActive(false);
        }

        /// <summary>
        /// This rebuilds Groups and Selectables from scratch. The dictionaries are not cleared here,
        /// so Refresh clears them before a second call, since Dictionary.Add throws on a duplicate.
        /// </summary>
        private void Setup()
        {
            Groups = new List<PCUISelectableGroup>();
            Selectables = new List<PCUISelectableObject>();

            SetupStructuresGroup();
            SetupScavengeGroup();

            // The Unity object test is true only when an arch test controller instance exists.
            // This adds the watchman button and changes the separator count in
            // SetupStructuresGroup.
            if (PCArchTestController.Instance)
            {
                CreateSpawnWatchmanSelectable();
            }

            // These two handlers make the roots mutually exclusive, so activating either root
            // deselects the other. They are attached to freshly created roots on each Setup, so
            // they are never attached twice.
            StructuresRootSelectable.OnSelectableValueChangedAction += (obj, active) =>
            {
                if (active)
                {
                    ScavengeRootSelectable.SetSelected(false);
                }
            };

            ScavengeRootSelectable.OnSelectableValueChangedAction += (obj, active) =>
            {
                if (active)
                {
                    StructuresRootSelectable.SetSelected(false);
                }
            };
        }

        /// <summary>
        /// Setup creates the objects and SetupTreeRelations links them. Visibility runs last
        /// because it reads each group's ParentSelectable and ParentGroup.
        /// </summary>
        private void Set()
        {
            Setup();
            SetupTreeRelations();
            SetupBuildingCategoryGroupsVisibility();
        }

        private void SetupStructuresGroup()
        {
            StructuresRootSelectable = Factory.Create<PCUISelectableObject>(RootGroup.SelectablePrefab, RootGroup.Content);
            StructuresRootSelectable.gameObject.SetActive(true);
            Selectables.Add(StructuresRootSelectable);

            // The group prefab's own selectable template is disabled before the group is cloned.
            // CreateCategory later clones that template and activates each copy itself.
            GroupPrefab.SelectablePrefab.gameObject.SetActive(false);
            var categoryGroup = Factory.Create<PCUISelectableGroup>(GroupPrefab, this.transform);
            Groups.Add(categoryGroup);
            CategoryGroup = categoryGroup;
            StructuresRootSelectable.ChildGroup = CategoryGroup;
            CategoryGroup.UseSeparator = true;
            // The watchman button is appended last to Groups[0], which is this group, so the
            // separator moves back by one when it exists. Without a controller the value is 1;
            // with one it is 2.
            CategoryGroup.SeparatorIndexFromEnd = 1 + (PCArchTestController.Instance ? 1 : 0);
            // The handler is removed before it is added, so Refresh calling this again leaves a
            // single subscription.
            InputManager.ToggleBuildingPanel -= ToggleRootSelectable;
            InputManager.ToggleBuildingPanel += ToggleRootSelectable;

            // Buildings are placed before roads, so a category shared by both is created by the
            // building pass, and the road pass reuses it through the dictionary. The road pass
            // also adds the deconstruction button.
            SetupBuildingCategories();
            SetupRoadsCategories();

            // Building toggles are added after each tree button, so each tree button is moved to
            // the end of its group again. This keeps it after the separator, which sits one place
            // from the end.
            TechTreeViewSelectables.ForEach(selectable => selectable.transform.SetAsLastSibling());

            // After Refresh, this field can still hold the destroyed button if no Law category was
            // rebuilt. The Unity-aware null check skips that case.
            if (!LawTreeSelectableInstance.SafeIsUnityNull())
            {
                LawTreeSelectableInstance.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// The serialized group is used directly rather than cloned, which is why Refresh spares
        /// it. It needs CategoryGroup, so this runs after SetupStructuresGroup.
        /// </summary>
        private void SetupScavengeGroup()
        {
            ScavengeRootSelectable = Factory.Create<PCUISelectableObject>(RootGroup.SelectablePrefab, RootGroup.Content);
            ScavengeRootSelectable.gameObject.SetActive(true);
            Selectables.Add(ScavengeRootSelectable);

            FunctionGroupPrefab.SelectablePrefab.gameObject.SetActive(true);
            Groups.Add(FunctionGroupPrefab);
            FunctionGroupPrefab.SetupForPrototype(ScavengeRootSelectable, CategoryGroup);
        }

        private void SetupRoadsCategories()
        {
            // Only buildable roads get a toggle. Unlike building toggles, road toggles get no
            // unlock callback and are not hidden for perk locks.
            foreach (var road in LogisticManager.GetAllRoads().Values)
            {
                if (road.IsBuildable())
                {
                    var categoryGroup = SelectableGroupByBuildingCategory.TryGetValue(road.Category, out var existingCategory)
                        ? existingCategory
                        : CreateCategory(road.Category, CategoryGroup.Content);

                    var selectable = Factory.Create<PCUISelectableObject>(StructureSelectable, categoryGroup.Content);

                    var vm = selectable.GetComponent<PCStructureViewModel>();
                    if (vm != null)
                    {
                        vm.Set(road);
                    }

                    Selectables.Add(selectable);
                    RoadBySelectableObject.Add(selectable, road);
                    selectable.gameObject.SetActive(true);
                    selectable.OnSelectableValueChangedAction += RoadToggleClick;
                    selectable.OnPointerEnterAction += RoadToggleHover;
                    selectable.InputManager = InputManager;
                    selectable.Sprite = road.Asset!.GetIcon;
                    // Lerping halfway to white lightens the colour. For example, red (1,0,0,1)
                    // becomes (1,0.5,0.5,1), and any alpha is pulled halfway to 1.
                    selectable.BackgroundColor = Color.Lerp(road.Asset!.PrimitiveColor, Color.white, 0.5f);
                }
            }

            SetupRoadDeconstructionButton();
        }

        private void SetupRoadDeconstructionButton()
        {
            // This needs LogisticCategoryGroup, which is set only when CreateCategory meets a
            // logistic category. If no buildable road or building has one, this is null and the
            // button is not created.
            if (LogisticCategoryGroup == null)
            {
                return;
            }

            // The button is cloned from the category toggle template, not from
            // StructureSelectable. It is not in RoadBySelectableObject and has no hover handler,
            // so the road lookups never see it.
            var selectable = Factory.Create<PCUISelectableObject>(
                GroupPrefab.SelectablePrefab,
                LogisticCategoryGroup.Content);

            Selectables.Add(selectable);
            selectable.gameObject.SetActive(true);

            selectable.Tooltip.SetText(RoadDeconstructionTooltip);
            selectable.Sprite = VisualDefinition.RoadDeconstructionIcon;
            selectable.BackgroundColor =
                Color.Lerp(VisualDefinition.RoadDeconstructionColor, Color.white, 0.5f);

            selectable.OnSelectableValueChangedAction += RoadDeconstructionToggleClick;
            selectable.InputManager = InputManager;
        }

        private void CreateSpawnWatchmanSelectable()
        {
            // The watchman prefab is required as well, so a controller without one adds no button.
            if (!PCArchTestController.Instance || !PCArchTestController.Instance.WatchmanPrefab)
            {
                return;
            }

            // Groups[0] is CategoryGroup at this point, so the button sits among the category
            // toggles, and SetAsLastSibling places it after the separator counted in
            // SetupStructuresGroup.
            SpawnWatchmanSelectable = Factory.Create<PCUISelectableObject>(SpawnWatchmanSelectablePrefab, Groups[0].Content);
            Selectables.Add(SpawnWatchmanSelectable);

            SpawnWatchmanSelectable.OnSelectableValueChangedAction -= ToggleSpawnWatchman;
            SpawnWatchmanSelectable.OnSelectableValueChangedAction += ToggleSpawnWatchman;

            SpawnWatchmanSelectable.gameObject.SetActive(true);
            SpawnWatchmanSelectable.InputManager = InputManager;
            SpawnWatchmanSelectable.transform.SetAsLastSibling();
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a toggle that is not a building
        /// toggle, and throws on a null key. Only building toggles are wired to the handlers that
        /// call this.
        /// </summary>
        private PCBuilding ChosenBuilding(PCUISelectableObject selectable) => BuildingBySelectableObject[selectable];

        private PCLogisticRoad ChosenRoad(PCUISelectableObject selectable) => RoadBySelectableObject[selectable];

        public void TryChooseStructureToBuild(PCBuilding structure)
        {
            // The current placement and scavenge are cancelled even when the structure turns out
            // to have no prefab, so choosing an invalid structure still clears the previous
            // choice.
            PrepareToBuildChoose();

            if (structure && structure.GetPrefab() && SelectionController)
            {
                BuildingManager.ChooseBuildingToBuild(structure);
                // The building's footprint and colour go to the selection controller, with
                // material override on. The range highlight is refreshed after the choice is
                // recorded.
                SelectionController.SetObjectToBuild(structure.GetPrefab(), structure.GetWidth(), structure.GetLength(), structure.GetPrimitiveColor(), true);
                RefreshStructureDetailsView(structure);
                WorldViewController.RangesHighlightController.RequestRefresh(true, true);
            }
        }

        private void TryChooseRoadToBuild(PCLogisticRoad road)
        {
            PrepareToBuildChoose();

            if (road && road.Asset!.Prefab && SelectionController)
            {
                // Build materials are cleared before the road is chosen. The road then goes to
                // placement with material override on, as buildings do.
                SelectionController.ForceClearMaterialsForBuilds();
                LogisticManager.ChooseRoadToBuild(road);
                SelectionController.SetObjectToBuild(
                    prefabOrObjectToInstantiate: road.Asset!.Prefab,
                    width: road.GetWidth(),
                    length: road.GetLength(),
                    primitiveColor: road.Asset!.PrimitiveColor, overrideMaterial: true
                );
                ShowRoadDetailsView(road);
                WorldViewController.RangesHighlightController.RequestRefresh(true, true);
            }
        }

        private void TryChooseWatchmanToBuild(GameObject watchmanPrefab)
        {
            PrepareToBuildChoose();

            if (watchmanPrefab && SelectionController)
            {
                PCArchTestController.Instance.ChooseWatchmanToSpawn(watchmanPrefab.GetComponent<IBuildableArchetype>());
                // The watchman is placed on a 1 by 1 footprint in white, with material override
                // off.
                SelectionController.SetObjectToBuild(watchmanPrefab, 1, 1, Color.white, false);
            }
        }

        /// <summary>
        /// Any earlier placement and scavenge are cancelled first, and the default view is shown
        /// only when it is not already active. This runs before every kind of placement.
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

        private void RefreshStructureDetailsView(PCBuilding structure)
        {
            // If the details view is not assigned, the null-conditional call does nothing.
            UIController.StructureDetailsView4K?.Setup(structure);
        }

        private void ShowRoadDetailsView(PCLogisticRoad road)
        {
            UIController.StructureDetailsView4K?.Setup(road);
        }

        public override void OnDeselectSelectable()
        {
            base.OnDeselectSelectable();

            // Leaving the toolbar also ends placement and hides the simple tooltip.
            SelectionController.CancelBuilding(false);
            TooltipController.HideSpecialTooltip(ETooltipType.Simple);
        }

        /// <summary>
        /// Deconstruction mode is always left first, because placement and deconstruction are
        /// exclusive.
        /// </summary>
        private void BuildingToggleClick(PCUISelectableObject selectable, bool isOn)
        {
            SelectionController.CancelRoadDeconstructionMode();

            var building = ChosenBuilding(selectable);

            // With a joystick, the isOn value is ignored. The first press on a building chooses
            // it, and a second press on the same building constructs it. For example, pressing A
            // chooses A, pressing A again builds, and pressing B after A switches the choice to B.
            if (InputManager.IsJoystick)
            {
                if (BuildingManager.ChosenBuildingToBuild == null || BuildingManager.ChosenBuildingToBuild != building)
                {
                    TryChooseStructureToBuild(building);
                }
                else
                {
                    if (BuildingManager.ChosenBuildingToBuild == building)
                    {
                        SelectionController.ConstructBuilding();
                    }
                }

                return;
            }

            if (isOn)
            {
                TryChooseStructureToBuild(building);

                // StructureSelectable clones must carry MVVMBindFixedTooltip, or this call throws.
                selectable.GetComponent<MVVMBindFixedTooltip>().ShowTooltip();
                TooltipController.ShowCursorTooltip();
                return;
            }

            // The choice is cancelled only if this building is still the chosen one, so turning
            // off an old toggle does not cancel a newer choice made with another toggle.
            if (BuildingManager.ChosenBuildingToBuild == building)
            {
                SelectionController.CancelChoosedBuilding(false);
                TooltipController.HideSpecialTooltip(ETooltipType.Simple);
            }
        }

        private void RoadDeconstructionToggleClick(PCUISelectableObject selectable, bool isOn)
        {
            // Any building choice is dropped before deconstruction mode is switched on or off, to
            // match the toggle.
            SelectionController.CancelChoosedBuilding(false);
            TooltipController.HideSpecialTooltip(ETooltipType.Simple);
            SelectionController.SetRoadDeconstructionMode(isOn);
        }

        /// <summary>
        /// Roads follow the mouse path of BuildingToggleClick only. There is no joystick branch, so
        /// a second press does not construct.
        /// </summary>
        private void RoadToggleClick(PCUISelectableObject selectable, bool isOn)
        {
            SelectionController.CancelRoadDeconstructionMode();

            if (isOn)
            {
                TryChooseRoadToBuild(ChosenRoad(selectable));

                selectable.GetComponent<MVVMBindFixedTooltip>().ShowTooltip();
                TooltipController.ShowCursorTooltip();
            }
            else
            {
                if (LogisticManager.ChosenLogisticRoadToBuild == ChosenRoad(selectable))
                {
                    SelectionController.CancelChoosedBuilding(false);
                    TooltipController.HideSpecialTooltip(ETooltipType.Simple);
                }
            }
        }

        private void BuildingToggleHover(PCUISelectableObject selectable)
        {
            // Hovering refreshes the toggle's view model with its building, so the details match
            // the hovered entry.
            selectable.GetComponent<PCStructureViewModel>().Set(ChosenBuilding(selectable));
        }

        private void RoadToggleHover(PCUISelectableObject selectable)
        {
            selectable.GetComponent<PCStructureViewModel>().Set(ChosenRoad(selectable));
        }

        private void SetupBuildingCategories()
        {
            var sortedBuildingCategories = BuildingManager.BuildingCategoriesAssets.GetOrderedCategoriesByUiIndex();
            // The HashSet joins buildings the tech tree can unlock with buildings that are
            // constructable now. A building found in both sources appears once. The check inside
            // the loop then drops any tech-tree entry that is not constructable.
            var allBuildings = new HashSet<PCBuilding>(TechTreeManager.GetBuildingsToUnlockList());
            allBuildings.AddRange(BuildingManager.GetAllBuildings().Where(b => b.Value.IsConstructable()).Select(b => b.Value));

            // Categories are walked in UI index order, so category toggles are created in that
            // order. Buildings are matched to a category by Id.
            foreach (var category in sortedBuildingCategories)
            {
                foreach (var building in allBuildings.Where(b => b.Category.Id == category.Id))
                {
                    if (building.IsConstructable())
                    {
                        var categoryGroup = SelectableGroupByBuildingCategory.TryGetValue(category, out var existingCategory)
                            ? existingCategory
                            : CreateCategory(category, CategoryGroup.Content);

                        var selectable = Factory.Create<PCUISelectableObject>(StructureSelectable, categoryGroup.Content);
                        Selectables.Add(selectable);
                        BuildingBySelectableObject.Add(selectable, building);
                        SetupBuilding(selectable, building);

                        // The toggle's Unlock is registered on the building, so an unlock changes
                        // the existing toggle without a rebuild.
                        building.NotifyOnUnlock(selectable.Unlock);
                    }
                }
            }
        }

        private void SetupBuildingCategoryGroupsVisibility()
        {
            foreach (var keyValuePair in SelectableGroupByBuildingCategory)
            {
                // Logistic groups are skipped, so this pass never hides them.
                if (!keyValuePair.Key.IsLogistic)
                {
                    SetupBuildingCategoryGroupVisibility(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        private void SetupBuildingCategoryGroupVisibility(PCBuildingUiCategoryAsset category, PCUISelectableGroup selectableGroup)
        {
            // The guard is repeated here because OnBuildingCategoryUnlocked calls this directly,
            // without the filter above.
            if (category.IsLogistic)
            {
                return;
            }

            // A category is shown if at least one of its buildings is constructable and not
            // perk-locked. Categories are compared by reference here, not by Id as in
            // SetupBuildingCategories.
            bool anyBuilding = BuildingManager.GetAllBuildings().Any(b => b.Value.IsConstructable() && !b.Value.IsPerkLocked() && b.Value.Category == category);
            PCUISelectableObject groupSelectableObject = selectableGroup.ParentSelectable;

            // The active state is changed, and the parent group's mask rebuilt, only when the
            // visibility actually differs.
            if (groupSelectableObject && groupSelectableObject.gameObject.activeInHierarchy != anyBuilding)
            {
                groupSelectableObject.gameObject.SetActive(anyBuilding);
                groupSelectableObject.ParentGroup.SetupMask();
            }
        }

        private void OnBuildingCategoryUnlocked(PCBuildingUiCategoryAsset category)
        {
            // Once no category is locked, no further unlock event can matter, so the handler
            // removes itself.
            if (BuildingManager.GetState().LockedBuildingCategories.IsNullOrEmpty())
            {
                BuildingManager.GetState().EventBuildingCategoryUnlocked -= OnBuildingCategoryUnlocked;
            }

            // A category that never got a group, because it had no constructable building or road
            // at setup time, has nothing to show.
            if (SelectableGroupByBuildingCategory.TryGetValue(category, out var categoryGroup))
            {
                SetupBuildingCategoryGroupVisibility(category, categoryGroup);
            }
        }

        private void SetupBuilding(PCUISelectableObject selectable, PCBuilding building)
        {
            // Perk-locked buildings keep a toggle in the dictionary, but the toggle starts hidden.
            selectable.gameObject.SetActive(!building.IsPerkLocked());

            var vm = selectable.GetComponent<PCStructureViewModel>();
            if (vm != null)
            {
                vm.Set(building);
            }
            selectable.InputManager = InputManager;

            selectable.Sprite = building.GetIcon();
            Color color = building.GetPrimitiveColor();
            // Alpha is forced to 1 before lerping, so a transparent building colour still gives an
            // opaque button. For example, blue (0,0,1) gives a background of (0.2,0.2,1) and a
            // checkmark of (0.3,0.3,1).
            color.a = 1;
            selectable.BackgroundColor = Color.Lerp(color, Color.white, 0.2f);
            selectable.CheckmarkColor = Color.Lerp(color, Color.white, 0.3f);
            selectable.OnSelectableValueChangedAction += BuildingToggleClick;
            selectable.OnPointerEnterAction += BuildingToggleHover;
        }

        /// <summary>
        /// Callers check the dictionary first, because the two Add calls below throw if the
        /// category already has a group. The group is cloned under this transform, while its toggle
        /// goes under the given parent.
        /// </summary>
        private PCUISelectableGroup CreateCategory(PCBuildingUiCategoryAsset category, Transform parent)
        {
            var groupCategory = Factory.Create<PCUISelectableGroup>(GroupPrefab, this.transform);
            Groups.Add(groupCategory);
            groupCategory.IsNestedGroup = true;

            if (category.IsLogistic)
            {
                // A logistic group keeps one item after its separator. That item is the category's
                // tree button added below.
                groupCategory.UseSeparator = true;
                groupCategory.SeparatorIndexFromEnd = 1;
                LogisticCategoryGroup = groupCategory;
            }

            var categorySelectable = Factory.Create<PCUISelectableObject>(GroupPrefab.SelectablePrefab, parent);
            Selectables.Add(categorySelectable);
            groupCategory.gameObject.SetActive(true);
            categorySelectable.gameObject.SetActive(true);
            categorySelectable.InputManager = InputManager;

            categorySelectable.ChildGroup = groupCategory;

            categorySelectable.Sprite = category.Sprite;
            categorySelectable.Tooltip.SetText(category.Data.Name);
            // Any change on a category toggle, on or off, tells the scavenge group to clear its
            // selection.
            categorySelectable.OnSelectableValueChangedAction += DeselectGathering;

            SelectableGroupByBuildingCategory.Add(category, groupCategory);
            SelectableObjectByBuildingCategory.Add(category, categorySelectable);

            // The Law category gets the law tree button, and every other category gets its own
            // tech tree button. Neither is created while an arch test controller exists.
            if (category.Data.ID == "Law")
            {
                CreateLawTreeSelectable(categorySelectable.ChildGroup);
            }
            else
            {
                CreateTechTreeSelectable(categorySelectable.ChildGroup);
            }

            return groupCategory;
        }

        private void DeselectGathering(PCUISelectableObject a, bool _1)
        {
            FunctionGroupPrefab.ScavengeOrExploreSelected(a, false);
        }

        private void CreateLawTreeSelectable(PCUISelectableGroup group)
        {
            if (PCArchTestController.Instance)
            {
                return;
            }

            LawTreeSelectableInstance = Factory.Create<PCUISelectableObject>(LawTreeSelectable, group.Content);
            Selectables.Add(LawTreeSelectableInstance);

            LawTreeSelectableInstance.OnSelectableValueChangedAction -= ToggleLawTreeView;
            LawTreeSelectableInstance.OnSelectableValueChangedAction += ToggleLawTreeView;

            LawTreeSelectableInstance.gameObject.SetActive(true);
            LawTreeSelectableInstance.InputManager = InputManager;

            // The tree button is the single item past the separator, so the index from the end is
            // 1.
            group.UseSeparator = true;
            group.SeparatorIndexFromEnd = 1;

            LawTreeSelectableInstance.transform.SetAsLastSibling();
        }

        private void CreateTechTreeSelectable(PCUISelectableGroup group)
        {
            if (PCArchTestController.Instance)
            {
                return;
            }

            var treeViewSelectableInstance = Factory.Create<PCUISelectableObject>(TechTreeViewSelectable, group.Content);
            Selectables.Add(treeViewSelectableInstance);
            TechTreeViewSelectables.Add(treeViewSelectableInstance);

            treeViewSelectableInstance.OnSelectableValueChangedAction -= ToggleTechTreeView;
            treeViewSelectableInstance.OnSelectableValueChangedAction += ToggleTechTreeView;

            treeViewSelectableInstance.gameObject.SetActive(true);
            treeViewSelectableInstance.InputManager = InputManager;

            group.UseSeparator = true;
            group.SeparatorIndexFromEnd = 1;

            treeViewSelectableInstance.transform.SetAsLastSibling();
        }

        /// <summary>
        /// The toggle only shows or hides the view. The return path from the view goes through
        /// TechTreeViewToggleWithoutNotify.
        /// </summary>
        private void ToggleTechTreeView(PCUISelectableObject a, bool active)
        {
            if (active)
            {
                TechTreeView.Show();
                return;
            }

            TechTreeView.Hide();
        }

        private void ToggleLawTreeView(PCUISelectableObject a, bool active)
        {
            if (active)
            {
                LawTreeView.Show();
                return;
            }

            LawTreeView.Hide();
        }

        private void TechTreeViewToggleWithoutNotify(bool active)
        {
            // Every category's tech tree button is set to the same state, so all copies follow the
            // view.
            TechTreeViewSelectables.ForEach(selectable => selectable.SetSelected(active, true));
        }

        private void LawTreeViewToggleWithoutNotify(bool active)
        {
            LawTreeSelectableInstance.SetSelected(active, true);
        }

        private void ToggleSpawnWatchman(PCUISelectableObject a, bool active)
        {
            if (active)
            {
                // Turning the button on starts a watchman placement, and turning it off cancels
                // the current choice.
                this.TryChooseWatchmanToBuild(PCArchTestController.Instance.WatchmanPrefab);
            }
            else
            {
                SelectionController.CancelChoosedBuilding(false);
            }
        }

        private void CancelChosenBuilding()
        {
            // The cases follow SelectionState. BuildingFocused closes the selected group, returns
            // focus to its parent toggle and drops any chosen building. DuringBuilding first drops
            // a chosen building and leaves the toolbar open. None closes the panel if it is open.
            switch (SelectionState)
            {
                case ESelectionState.BuildingFocused:
                    // First is safe here, because BuildingFocused is only returned when at least
                    // one group is selected.
                    var selectedGroup = Groups.First(a => a.Selected);
                    selectedGroup.DeselectSelectables();
                    selectedGroup.ParentSelectable.Toggle.Select();
                    if (BuildingManager.ChosenBuildingToBuild)
                    {
                        SelectionController.CancelChoosedBuilding(false);
                    }
                    break;
                case ESelectionState.DuringBuilding:
                    if (BuildingManager.ChosenBuildingToBuild)
                    {
                        SelectionController.CancelChoosedBuilding(false);
                    }
                    else
                    {
                        // Despite its name, this variable is the first toggle after the structures
                        // root in creation order, usually the first category toggle. It is used
                        // only when no group is selected.
                        var alreadyFocusedSelectable = Selectables.Except(new[] { StructuresRootSelectable }).FirstOrDefault();
                        var selectedSelectable = Groups.FirstOrDefault(a => a.Selected);
                        if (selectedSelectable != null)
                        {
                            selectedSelectable.DeselectSelectables();
                            selectedSelectable.ParentSelectable.Toggle.Select();
                        }
                        else if (alreadyFocusedSelectable != null)
                        {
                            alreadyFocusedSelectable.ParentGroup.GetDefaultSelectable().Select();
                        }
                    }
                    break;
                case ESelectionState.None:
                    if (IsToggled)
                    {
                        // ToggleRootSelectable acts only in the None state, which holds in this
                        // case.
                        ToggleRootSelectable();
                    }
                    break;
            }
        }

        private void InputManagerOnNonZeroUiVertical(float vertical)
        {
            if (IsToggled)
            {
                // Positive input reselects the focused toolbar item, and negative input cancels
                // any active placement or scavenge.
                if (vertical > 0)
                {
                    // The chain does nothing when no object is selected or the selected object is
                    // not a toolbar item.
                    EventSystem.current.currentSelectedGameObject?.GetComponent<PCUISelectableObject>()?.Select();
                }
                else if (vertical < 0)
                {
                    if (BuildingManager.ChosenBuildingToBuild)
                    {
                        SelectionController.CancelChoosedBuilding(false);
                    }

                    DepositGroupSelectionController.CancelScavenge();

                    // With the arch test controller, a watchman placement is also cancelled.
                    if (PCArchTestController.Instance)
                    {
                        SelectionController.CancelBuilding(false);
                    }
                }
            }
        }

        private void ToggleRootSelectable()
        {
            // The panel key is ignored during placement or focus, so the panel cannot collapse
            // under an active choice.
            if (SelectionState == ESelectionState.None)
            {
                StructuresRootSelectable.ToggleBuildingPanelDown();
            }
        }

        protected override void DeselectCurrentToggle()
        {
            // The tooltip is hidden before the base class clears the toggle.
            TooltipController.HideSpecialTooltip(ETooltipType.Simple);
            base.DeselectCurrentToggle();
        }

        public void ResetSelection()
        {
            if (CurrentFocusGroup)
            {
                // The open category is closed when the focused group has no current item, or when
                // the current item has no child group and is not selected.
                if (!CurrentFocusGroup.CurrentSelectableObject || (!CurrentFocusGroup.CurrentSelectableObject.ChildGroup && !CurrentFocusGroup.CurrentSelectableObject.Selected))
                {
                    CategoryGroup.CurrentSelectableObject.Deselect();
                }
            }

            TooltipController.HideSpecialTooltip(ETooltipType.Simple);
        }

        protected override void OnBackgroundClickAction()
        {
            // The reset is skipped when the pointer is over the toolbar, when the right mouse
            // button is down, and on the first background click after a hyperlink.
            if (CategoryGroup && CategoryGroup.CurrentSelectableObject && !IsHovered && !HyperlinkActivation && !InputManager.IsMouseRightButtonDown)
            {
                ResetSelection();
            }

            if (HyperlinkActivation)
            {
                HyperlinkActivation = false;
            }
        }

        public void SelectChoosedCategory(PCBuildingUiCategoryAsset category)
        {
            // The flag is set even for a category with no group, so the next background click is
            // skipped in that case too.
            HyperlinkActivation = true;

            if (SelectableObjectByBuildingCategory.TryGetValue(category, out var selectableObject))
            {
                // The toggle is set on and then selected, which opens the category as a click
                // would.
                selectableObject.Toggle.isOn = true;
                selectableObject.Select();
            }
        }

        public void SelectBuilding(PCBuilding building)
        {
            SelectChoosedCategory(building.Category);
            // The building must have a toolbar toggle. Otherwise the default pair gives a null
            // key, and the lookup in BuildingToggleClick throws. With a joystick, calling this
            // twice for the same building constructs it.
            var selectable = BuildingBySelectableObject.FirstOrDefault(x => x.Value == building).Key as PCUISelectableObject;
            BuildingToggleClick(selectable, true);
        }

        public void SelectRoad(PCLogisticRoad road)
        {
            // Unlike SelectBuilding, this does not open the road's category first.
            var selectable = RoadBySelectableObject.FirstOrDefault(x => x.Value == road).Key as PCUISelectableObject;
            RoadToggleClick(selectable, true);
        }
    }
}
