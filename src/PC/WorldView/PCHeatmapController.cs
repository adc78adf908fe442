/*
 * Drives the needs/status billboards over structure views in the world view. Selection state comes
 * in through the filter setters, and every change calls the static MarkToRefresh. Start also
 * registers the controller with the time manager, so that each tick marks a refresh. OnUpdate
 * rebuilds billboards only while that flag is set. A refresh first snapshots the view mode, tribes
 * and categories into a VariableBlock, then walks each structure view: HandleBillboards adds or
 * refreshes billboards and records which categories it showed, and HandleNotSelectedBillboards
 * removes the rest.
 */
using Newtonsoft.Json;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.TerrainGrid;
using PC.UI;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace PC.WorldView
{
    /// <summary>
    /// Besides the injected managers, the world view constructor is assigned in the inspector and
    /// supplies the list of created structure views.
    /// </summary>
    public class PCHeatmapController : SerializedMonoBehaviour, ITimeClient
    {
        [Inject] private PCDefaults Defaults;

        [Inject] private PCTimeManager TimeManager;

        [Inject] private PCCitizenManager CitizenManager;

        [Inject] private PCCitizenNeedsDataManager NeedsDataManager;

        [SerializeField] private global::PCWorldViewConstructor WorldViewConstructor;

        [Inject] private PCBuildingManager BuildingManager;

        /// <summary>
        /// Scratch set used by SetupVariableBlock to merge structure views without duplicates; it
        /// is cleared right after being copied into ViewsCollection.
        /// </summary>
        private HashSet<PCWorldViewStructure> ViewsSet = new HashSet<PCWorldViewStructure>();

        /// <summary>
        /// Holds the merged view list while a needs-filter refresh iterates it; OnUpdate clears it
        /// once the loop ends.
        /// </summary>
        private List<PCWorldViewStructure> ViewsCollection = new List<PCWorldViewStructure>();

        ////This is list of categories that are currently visible on the generic statuses group in structure UI
        private HashSet<PCCitizenStatusCategoryAsset> ActiveCategoriesInStructureView = new HashSet<PCCitizenStatusCategoryAsset>();

        /// <summary>
        /// The single status category shown in needs-filter heatmap mode; null means no category is
        /// picked.
        /// </summary>
        public PCCitizenStatusCategoryAsset SelectedNeedsType { get; private set; }

        /// <summary>
        /// Raised after any change to the selected category, the selected tribes or the heatmap
        /// view type.
        /// </summary>
        public event Action EventSelectionChanged;

        /// <summary>
        /// Static, so MarkToRefresh from anywhere and every instance share one flag; OnUpdate
        /// resets it after a full pass.
        /// </summary>
        private static bool ForceRefresh;

        /// <summary>
        /// Tribes picked by the user for the needs filter, kept without duplicates by
        /// OnTribeForNeedsChanged.
        /// </summary>
        private List<PCCitizenTribe> SelectedTribesForNeeds = new List<PCCitizenTribe>();

        [Inject(Id = EViewType.NeedsFilter)] private LazyInject<IView> NeedsFilterView;

        /// <summary>
        /// Picking the already selected category does nothing. While nothing is selected, any call,
        /// including one with null, stores the value and raises the event again.
        /// </summary>
        public void OnNeedsFilterChanged(PCCitizenStatusCategoryAsset needType)
        {
            if (SelectedNeedsType == null || !SelectedNeedsType.Equals(needType))
            {
                SelectedNeedsType = needType;

                EventSelectionChanged?.Invoke();

                MarkToRefresh();
            }
        }

        /// <summary>
        /// Builds a new list on each call and drops selected tribes whose IsActive is false, so a
        /// deactivated tribe stays selected but is not counted.
        /// </summary>
        public List<PCCitizenTribe> GetSelectedActiveTribesForNeeds() => SelectedTribesForNeeds.Where(tribe => tribe.IsActive()).ToList();

        /// <summary>
        /// A null or destroyed tribe is ignored. Adding a tribe that is already selected, or
        /// removing one that is not, leaves the state alone and raises no event.
        /// </summary>
        public void OnTribeForNeedsChanged(PCCitizenTribe tribe, bool active)
        {
            if (!tribe)
            {
                return;
            }

            if (active && !SelectedTribesForNeeds.Contains(tribe))
            {
                SelectedTribesForNeeds.Add(tribe);

                EventSelectionChanged?.Invoke();

                MarkToRefresh();

                return;
            }

            if (!active && SelectedTribesForNeeds.Remove(tribe))
            {
                EventSelectionChanged?.Invoke();

                MarkToRefresh();
            }
        }

        /// <summary>
        /// Always raises the event and marks a refresh, even if the list was already empty.
        /// </summary>
        public void ClearSelectedTribesForNeeds()
        {
            SelectedTribesForNeeds.Clear();

            EventSelectionChanged?.Invoke();

            MarkToRefresh();
        }

        public static void MarkToRefresh()
        {
            ForceRefresh = true;
        }

        public enum EHeatmapViewType
        {
            None,
            NeedsFilter
        }

        public EHeatmapViewType CurrentHeatmapViewType;

        public EHeatmapViewType PrevHeatmapViewType;

        /// <summary>
        /// The refresh is marked before the type changes. Switching to None runs OnUpdate at once,
        /// so the per-building billboards replace the heatmap ones without waiting for the next
        /// update.
        /// </summary>
        public void ChangeHeatmapViewType(EHeatmapViewType newType)
        {
            if (CurrentHeatmapViewType != newType)
            {
                MarkToRefresh();

                CurrentHeatmapViewType = newType;

                EventSelectionChanged?.Invoke();

                if (CurrentHeatmapViewType == EHeatmapViewType.None)
                {
                    OnUpdate();
                }
            }
        }

        [JsonIgnore]
        private List<PCCitizenStatusCategoryAsset> StatusCategoriesCache = new List<PCCitizenStatusCategoryAsset>();

        /// <summary>
        /// Packs palette and style indices into a Color so a shader can read them from its
        /// channels.
        /// </summary>
        [Serializable]
        public class VisualSet
        {
            public Vector2Int ReferenceRangeValue; // not used

            [Header("Building")]
            public int ColorIndex; // 0 to 256

            public int OutlineStyleIndex; // 0 to 3

            [Range(0f, 1f)]
            public float Intensity;

            [Header("Tile")]
            public int TileColorIndex; // 0 to 256

            public int TileOutlineStyleIndex; // 0 to 3

            public int TileEffectIndex; // 0 to 3

            [Range(0f, 1f)]
            public float TileIntensity;

            /// <summary>
            /// Each index is divided by 256. For example, ColorIndex 128 gives r = 0.5 and
            /// OutlineStyleIndex 2 gives g = 0.0078125. Blue is 0 and alpha carries Intensity.
            /// </summary>
            public Color GetColorForShader()
            {
                return new Color(
                        ColorIndex / 256f,
                        OutlineStyleIndex / 256f,
                        0f,
                        Intensity);
            }

            /// <summary>
            /// Same packing for tiles, with TileEffectIndex in the blue channel and TileIntensity
            /// in alpha.
            /// </summary>
            public Color GetTileColorForShader()
            {
                return new Color(
                        TileColorIndex / 256f,
                        TileOutlineStyleIndex / 256f,
                        TileEffectIndex / 256f,
                        TileIntensity);
            }
        }

        [Serializable]
        public class ViewSet
        {
            public Dictionary<string, VisualSet> VisualSets = new Dictionary<string, VisualSet>();
        }

        /// <summary>
        /// Maps each heatmap view type to its named visual sets.
        /// </summary>
        public Dictionary<EHeatmapViewType, ViewSet> ViewSets = new Dictionary<EHeatmapViewType, ViewSet>();

        [Inject(Id = EViewType.Default)] private LazyInject<IView> DefaultView;

        /// <summary>
        /// The sampling frequency from Defaults sets how many ticks pass between the OnTick calls
        /// that mark a refresh. The first refresh is also marked here.
        /// </summary>
        public void Start()
        {
            TimeManager.RegisterClient(this, Defaults.StatusesFilterSamplingFrequencyTicks);

            MarkToRefresh();
        }

        public void OnTick(int tickFrequency)
        {
            MarkToRefresh();
        }

        /// <summary>
        /// Compares the tile's last written color component by component and only writes when it
        /// differs. The section is told before and after, the tile stores the color and frame, and
        /// the tile joins the section's selection pixel set. When checkWasReadyToClear is true and
        /// the section is flagged ready to clear, the write is skipped. In every case the flag ends
        /// up false.
        /// </summary>
        private void UpdateInteractionTexture(PCTerrainGridTile tile, Color newColor, bool checkWasReadyToClear = false)
        {
            var parentSection = tile.ParentSection;

            if (!checkWasReadyToClear || !parentSection.InteractionTextureForSelectionReadyToClear)
            {
                Color prevColor = tile.LastInteractionTexturePixelColor;

                if (prevColor.a != newColor.a || prevColor.r != newColor.r || prevColor.g != newColor.g || prevColor.b != newColor.b)
                {
                    parentSection.OnInteractionTextureWillBeChanged();

                    tile.LastInteractionTexturePixelColor = newColor;

                    tile.LastInteractionTextureUpdatedAtFrame = Time.frameCount;

                    parentSection.OnInteractionTextureChanged();

                    parentSection.InteractionTexturePixelsForSelection.Add(tile);
                }
            }

            parentSection.InteractionTextureForSelectionReadyToClear = false;
        }

        /// <summary>
        /// Does nothing except record the view type unless a refresh was marked. One marked refresh
        /// therefore costs a single full pass however many changes set the flag.
        /// </summary>
        public void OnUpdate()
        {
            if (ForceRefresh)
            {
                SetupVariableBlock(out VariableBlock variableBlock, out IReadOnlyList<PCWorldViewStructure> allStructureViews);

                // cache
                StatusCategoriesCache.Clear();
                // Reloads the filter-view categories on each refresh into a reused list, so the
                // per-structure code reads a stable snapshot by index.
                StatusCategoriesCache.AddRange(NeedsDataManager.GetNeedsStatusCategoriesForFilterView());
                variableBlock.statusCategories = StatusCategoriesCache;
                variableBlock.statusCategoriesCount = variableBlock.statusCategories.Count;

                // The same set instance is shared with every HandleStructure call, which clears it
                // per structure.
                variableBlock.activeCategoriesInStructureView = ActiveCategoriesInStructureView;

                // Each structure view gets its own LocalVariableBlock. The shared VariableBlock is
                // passed by ref, so its set is reused.
                for (int i = allStructureViews.Count - 1; i >= 0; i--)
                {
                    LocalVariableBlock localVariableBlock;
                    localVariableBlock.structureView = allStructureViews[i];

                    // We're iterating on the viewSets of structures
                    HandleStructure(ref variableBlock, ref localVariableBlock);
                }

                ViewsCollection.Clear();

                ForceRefresh = false;
            }

            // Updated on every call, whether or not a refresh ran.
            PrevHeatmapViewType = CurrentHeatmapViewType;
        }

        /// <summary>
        /// Snapshot of view mode, tribes and categories for one refresh, passed by ref so the
        /// struct is not copied per structure.
        /// </summary>
        private struct VariableBlock
        {
            public IReadOnlyList<PCCitizenTribe> tribesForNeedsFilter;
            public IReadOnlyList<PCCitizenTribe> tribesForOtherFilters;
            public bool showOnlyForMortality;
            public bool isCurrentHeatmapViewTypeActive;
            public PCCitizenStatusCategoryAsset currentCategory;
            public HashSet<PCCitizenStatusCategoryAsset> activeCategoriesInStructureView;
            public bool isDefaultOrNeedsFilterViewActive;
            public int statusCategoriesCount;
            public List<PCCitizenStatusCategoryAsset> statusCategories;
            public bool isDefaultViewActive;
        }

        private struct LocalVariableBlock
        {
            public PCWorldViewStructure structureView;
        }

        private struct LocalVariableBlock1
        {
            public PCStructureInstance structure;
        }

        /// <summary>
        /// Works out the view mode first. Needs-filter heatmap mode requires the needs filter view
        /// to be active and the type to be NeedsFilter. In that mode the structure list becomes the
        /// union of all created views and the views of citizens' workplace structures. After that
        /// it chooses which tribes feed each filter.
        /// </summary>
        private void SetupVariableBlock(out VariableBlock block, out IReadOnlyList<PCWorldViewStructure> allStructureViews)
        {
            block = default;
            block.isDefaultViewActive = DefaultView.Value.IsActiveView();
            bool needsFilterViewActive = NeedsFilterView.Value.IsActiveView();
            block.isCurrentHeatmapViewTypeActive = (needsFilterViewActive) && CurrentHeatmapViewType == EHeatmapViewType.NeedsFilter;
            block.isDefaultOrNeedsFilterViewActive = block.isDefaultViewActive || needsFilterViewActive;

            allStructureViews = WorldViewConstructor.CreatedWorldViews;

            if (block.isCurrentHeatmapViewTypeActive)
            {
                ViewsSet.AddRange(allStructureViews);

                foreach (var citizen in CitizenManager.GetAllCitizens())
                {
                    if (citizen.CurrentWorkforce)
                    {
                        var view = WorldViewConstructor.GetViewForStructure(citizen.CurrentWorkforce.GetWorkforceProvider().LogisticPoint.StructureInstance);

                        if (view)
                        {
                            ViewsSet.Add(view);
                        }
                    }
                }

                // ToList copies the set, so clearing the set for the next refresh leaves the list
                // intact.
                ViewsCollection = ViewsSet.ToList();
                ViewsSet.Clear();

                allStructureViews = ViewsCollection;
            }

            block.currentCategory = null;

            block.tribesForNeedsFilter = GetSelectedActiveTribesForNeeds();

            block.tribesForOtherFilters = CitizenManager.GetActiveTribes();

            block.showOnlyForMortality = false;

            // With no active tribes, fallbacks keep billboards visible. Mortality with no picked
            // tribes uses every tribe. Other filters also switch to every tribe and set
            // showOnlyForMortality, so only mortality billboards appear in the per-building mode.
            if (CitizenManager.GetActiveTribes().Count() <= 0)
            {
                if (SelectedNeedsType != null && SelectedNeedsType == NeedsDataManager.StatusCategoriesAssetSet.MortalityCategory && block.tribesForNeedsFilter.IsNullOrEmpty())
                {
                    // If we show mortality on heatmap, we need tribe data
                    block.tribesForNeedsFilter = CitizenManager.GetTribes();
                }

                // But when we show Needs status packs, we always need tribe data for it to be visible
                if (block.tribesForOtherFilters.IsNullOrEmpty())
                {
                    block.tribesForOtherFilters = CitizenManager.GetTribes();
                    block.showOnlyForMortality = true;
                }
            }

            // In heatmap mode an empty tribe choice falls back to all tribes for mortality and to
            // the active tribes for any other category. Only here does currentCategory get set.
            if (block.isCurrentHeatmapViewTypeActive)
            {
                if (block.tribesForNeedsFilter.IsNullOrEmpty())
                {
                    if (SelectedNeedsType != null && SelectedNeedsType == NeedsDataManager.StatusCategoriesAssetSet.MortalityCategory)
                    {
                        block.tribesForNeedsFilter = CitizenManager.GetTribes();
                    }
                    else
                    {
                        block.tribesForNeedsFilter = CitizenManager.GetActiveTribes();
                    }
                }

                if (SelectedNeedsType != null)
                {
                    block.currentCategory = SelectedNeedsType;
                }

            }
        }

        /// <summary>
        /// Clearing the shared set first keeps it limited to the categories this structure shows.
        /// HandleNotSelectedBillboards relies on that to remove stale billboards.
        /// </summary>
        private void HandleStructure(ref VariableBlock variableBlock, ref LocalVariableBlock localVariableBlock)
        {
            PCStructureInstance structure;

            variableBlock.activeCategoriesInStructureView.Clear();

            structure = localVariableBlock.structureView.Structure;

            LocalVariableBlock1 localVariableBlock1;
            localVariableBlock1.structure = structure;

            HandleBillboards(ref variableBlock, ref localVariableBlock, ref localVariableBlock1);

            HandleNotSelectedBillboards(ref variableBlock, ref localVariableBlock);
        }

        /// <summary>
        /// Two modes. In needs-filter heatmap mode one category is shown, with a billboard per
        /// status or a death total. Otherwise each building whose content is a PCBuildingInstance
        /// gets one icon billboard per category with a positive count. Every category shown is
        /// added to the active set.
        /// </summary>
        private void HandleBillboards(ref VariableBlock variableBlock, ref LocalVariableBlock localVariableBlock, ref LocalVariableBlock1 localVariableBlock1)
        {
            Sprite mortalitySprite = NeedsDataManager.StatusCategoriesAssetSet.MortalityCategory.GetIcon;

            if (variableBlock.isCurrentHeatmapViewTypeActive) // Only one category shown - billboards per unit
            {
                if (SelectedNeedsType != null)
                {
                    int statusDataCount = 0;

                    // Mortality sums death cases over the chosen tribes. For example, tribe A has
                    // cases {2, 1} and tribe B has {3}, so the billboard reads 6. A structure
                    // without a states manager gets nothing added.
                    if (SelectedNeedsType == NeedsDataManager.StatusCategoriesAssetSet.MortalityCategory)
                    {
                        if (localVariableBlock1.structure.StatesManager == null)
                        {
                            return;
                        }

                        foreach (var tribe in variableBlock.tribesForNeedsFilter)
                        {
                            if (localVariableBlock1.structure.StatesManager.GetAllDeathCasesesInTribeForNotification(tribe) != null)
                            {
                                statusDataCount += localVariableBlock1.structure.StatesManager.GetAllDeathCasesesInTribeForNotification(tribe).Sum(d => d.Value);
                            }
                        }

                        if (statusDataCount > 0)
                        {
                            localVariableBlock.structureView.Billboards.AddOrRefreshBillboard(
                                EBillboardType.Information,
                                text: statusDataCount.ToString(),
                                icon: variableBlock.currentCategory.GetIcon,
                                color: Color.white,
                                overrideIconScale: 1f,
                                activeRotator: true);

                            variableBlock.activeCategoriesInStructureView.Add(variableBlock.currentCategory);
                        }
                    }
                    else
                    {
                        // Other categories show one billboard per status with a positive count,
                        // tinted by its problem tier. The category counts as active once any of
                        // them is shown.
                        if (localVariableBlock1.structure.GetCurrentStatusDataCountsByCategoryOnlyInside(variableBlock.tribesForNeedsFilter).TryGetValue(SelectedNeedsType, out var data))
                        {
                            bool statusDummyShown = false;

                            foreach (var kvp in data)
                            {
                                if (kvp.Value > 0)
                                {
                                    localVariableBlock.structureView.Billboards.AddOrRefreshBillboard(
                                        EBillboardType.Information,
                                        text: kvp.Value.ToString(),
                                        icon: kvp.Key.GetIcon,
                                        color: Color.white,
                                        overrideIconScale: 1f,
                                        activeRotator: true,
                                        backgroundColor: NeedsDataManager.StatusAssetSet.GetProblemTierColor(kvp.Key));

                                    statusDummyShown = true;
                                }
                            }

                            if (statusDummyShown)
                            {
                                variableBlock.activeCategoriesInStructureView.Add(variableBlock.currentCategory);
                            }
                        }
                    }
                }
            }
            else if (variableBlock.isDefaultOrNeedsFilterViewActive && variableBlock.statusCategoriesCount > 0 && localVariableBlock1.structure.GetStructureContent() is PCBuildingInstance building) // Multiple categories shown at once - billboard per building
            {
                // A building is skipped when a category is selected and its needs filter type does
                // not match it, or when the building manager rejects it.
                if ((!SelectedNeedsType || building.Building.NeedsFilterType == SelectedNeedsType.FilterType) && PCBuildingManager.CanShowStructureInNeedsStatusFilter(localVariableBlock1.structure))
                {
                    // Fetched lazily, at most once per building, and only if some category wants
                    // building billboards.
                    IReadOnlyDictionary<PCCitizenStatusCategoryAsset, int> countsPerCategory = null;

                    for (int i = 0; i < variableBlock.statusCategoriesCount; i++)
                    {
                        PCCitizenStatusCategoryAsset statusCategory = variableBlock.statusCategories[i];

                         bool isMortalityCategory = statusCategory == NeedsDataManager.StatusCategoriesAssetSet.MortalityCategory;

                        // Mortality is marked active without creating a billboard here when the
                        // default view is active or the structure view allows death status, so an
                        // existing mortality billboard is not removed. Otherwise it falls through
                        // to the normal count check.
                        if (isMortalityCategory)
                        {
                            if (variableBlock.isDefaultViewActive || localVariableBlock.structureView.CanShowDeathStatus())
                            {
                                variableBlock.activeCategoriesInStructureView.Add(statusCategory);
                                continue;
                            }
                        }
                       else if (variableBlock.showOnlyForMortality)
                        {
                            continue;
                        }

                        if (statusCategory.Data.ShowBillboardOnBuildings)
                        {
                            if (countsPerCategory == null)
                            {
                                countsPerCategory = building.GetCurrentStatusDataCountsByCategory(variableBlock.tribesForOtherFilters);
                            }

                            if (countsPerCategory.TryGetValue(statusCategory, out var count) && count > 0)
                            {


                                Sprite icon = statusCategory.GetIcon;
                                // Deaths whose cause falls in this category make the billboard
                                // rotate and blink the mortality icon over the category icon.
                                int mortalityNotificationCount = localVariableBlock.structureView.Structure.StatesManager.GetDeathCasesInAllTribesOnlyByCauseCategoryForNotification(statusCategory);


                                bool animate = mortalityNotificationCount > 0 || isMortalityCategory;

                                var billboard = localVariableBlock.structureView.Billboards.AddOrRefreshBillboard(
                                        EBillboardType.Information,
                                        text: "",
                                        icon: icon,
                                        color: Color.white,
                                        overrideIconScale: 1f,
                                        activeRotator: animate);

                                if(mortalityNotificationCount > 0)
                                {
                                    billboard.SetBlinkingIcon(mortalitySprite);
                                }

                                variableBlock.activeCategoriesInStructureView.Add(statusCategory);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes billboards of categories not recorded as active for this structure. With nothing
        /// active, all categories are removed. With, say, 5 categories and 2 active, the other 3
        /// are removed. If the active count is not below the category count, nothing is removed.
        /// </summary>
        private void HandleNotSelectedBillboards(ref VariableBlock variableBlock, ref LocalVariableBlock localVariableBlock)
        {
            if (!localVariableBlock.structureView.Billboards.HaveSomeVisibleBillboards)
            {
                return;
            }

            int activeCategoriesCount = variableBlock.activeCategoriesInStructureView.Count;

            if (activeCategoriesCount == 0)
            {
                for (int i = 0; i < variableBlock.statusCategoriesCount; i++)
                {
                    RemoveBillbardForCategory(variableBlock.statusCategories[i], ref localVariableBlock);
                }

                return;
            }

            if (activeCategoriesCount < variableBlock.statusCategoriesCount)
            {
                for (int i = 0; i < variableBlock.statusCategoriesCount; i++)
                {
                    var category = variableBlock.statusCategories[i];

                    if (!variableBlock.activeCategoriesInStructureView.Contains(category))
                    {
                        RemoveBillbardForCategory(category, ref localVariableBlock);
                    }
                }
            }
        }

        /// <summary>
        /// Removes both the category-icon billboard used per building and the per-status icon
        /// billboards used in heatmap mode, since billboards are looked up by icon.
        /// </summary>
        private void RemoveBillbardForCategory(PCCitizenStatusCategoryAsset statusCategory, ref LocalVariableBlock localVariableBlock)
        {
            localVariableBlock.structureView.Billboards.RemoveBillboard(EBillboardType.Information, statusCategory.GetIcon);
            var statusInstances = NeedsDataManager.GetStatusInstancesByCategory(statusCategory); 

            int count = statusInstances.Count;

            for (int i = 0; i < count; i++)
            {
                var statusDummy = statusInstances[i];

                localVariableBlock.structureView.Billboards.RemoveBillboard(EBillboardType.Information, statusDummy.Asset.GetIcon);
            }
        }
    }
}
