/*
 * Draws the runtime overlay on the terrain grid material. Each LateUpdate it collects circular
 * ranges and straight lines into per-frame lists. Ranges cover electricity generators, cluster
 * views, warehouse reach, building service radii, and deposit and exploration areas. Lines cover
 * citizen home-to-work links, cluster transfer lines and distance-to-nearest-warehouse lines. The
 * lists are sorted and copied into fixed 1000-entry Vector4 buffers, handed to the terrain grid
 * manager, and emptied after each draw, so anything queued through AddVisualRange or AddVisualLine
 * is drawn at the next LateUpdate. The same pass builds the highlight rectangles sent to the
 * static grid-material refresh, handles water-section creation and the default water material's
 * shoreline keyword, and reports when the overlay switches between shown and hidden.
 */
using PC;
using PC.Buildings;
using PC.Citizens;
using PC.Logistics;
using PC.TechTree;
using PC.TerrainGrid;
using PC.UI;
using PC.WorldView;
using static PCDataBuildingsModesTuple;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using VM;
using Zenject;
using static PC.TerrainGrid.PCTerrainGridTile;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Class responsible for updating referenced materials in runtime, regarding colors for each tile in 3d terrain grid/ghost image visualisation
    /// </summary>
    public class PCTerrainGridVisualisation : SerializedMonoBehaviour
    {
        /// <summary>
        /// Records that the default water material had the shoreline-map keyword enabled before
        /// LateUpdate switched it off, so OnApplicationQuit can switch it back on.
        /// </summary>
        private bool DefaultWaterMaterialHasShorelineMap;

        #region SerializedFields
        /// <summary>
        /// Scene references are set in the inspector; the [Inject] fields below are filled by
        /// Zenject, and the last two manager fields carry both attributes.
        /// </summary>
        [SerializeField] private PCTerrainGridController TerrainGridController;
        [SerializeField] private PCWorldViewController WorldViewController;
        [SerializeField] public PCWorldViewConstructor WorldViewConstructor;
        [SerializeField] private PCWorldObjectController WorldObjectController;
        [SerializeField] private PCTerrainGridSelectionController TerrainGridSelectionController;
        [SerializeField] private PCDepositGroupSelectionController DepositGroupSelectionController;
        [SerializeField] private PCClusterDivideSelectionController ClusterDivideSelectionController;
        [SerializeField] private PCTerrainGridFogOfWarController TerrainGridFogOfWarController;
        /// <summary>
        /// Resolved lazily; every access in this class goes through Value.
        /// </summary>
        [Inject] private LazyInject<PCClusterController> ClusterController;
        [Inject] private PCConstructionsRequestsManager ConstructionRequestsManager;
        [Inject] private PCScavengeRequestsManager ScavengeRequestsManager;
        [Inject] private PCExploreRequestsManager ExploreRequestsManager;
        [Inject] private PCWaterManager WaterManager;
        [Inject] private IGameManager GameManager;
        [Inject] private PCCitizenManager CitizenManager;
        [Inject] private PCTerrainGridSelectionManager TerrainGridSelectionManager;
        [Inject] private PCTechTreeManager TechTreeManager;
        [Inject] private PCElectricityGridsManager ElectricityGridsManager;
        [Inject] private PCDefaults Defaults;
        [SerializeField] public PCTerrainGridManager TerrainGridManager;
        [SerializeField][Inject] public PCBuildingManager BuildingManager;
        [SerializeField][Inject] public PCLogisticManager LogisticManager;
        #endregion

        #region PublicFields
        /// <summary>
        /// Tile under the cursor's ground position, refreshed in Update while a game is running;
        /// null when that position lies outside every terrain section.
        /// </summary>
        public PCTerrainGridTile TargetTile;
        /// <summary>
        /// These two pairs of constants bound the inclusive color-index bands tested by
        /// CheckIfColorIsLowStepped (190 to 195) and CheckIsColorHalfStepped (45 to 57), which set
        /// the draw order in DrawRanges.
        /// </summary>
        private const int WarehouseColorIndex = 190;
        private const int InactiveWarehouseColorIndex = 195;
        private const int ClusterColorsStartIndex = 45;
        private const int ClusterColorsEndIndex = 57;
        /// <summary>
        /// Colors for citizen links drawn when a building is selected. The first is the default and
        /// the second marks the highlighted citizen's link. The third is used for every other link
        /// once that highlighted link has been drawn.
        /// </summary>
        public Color ShelterToWorkplaceLineColor;
        public Color ShelterToWorkplaceHighlightedCitizenLineColor;
        public Color ShelterToWorkplaceInactiveLineColor;

        /// <summary>
        /// Transfer line visualisation variables
        /// </summary>
        public PCLineVisualisation TansferLine;
        /// <summary>
        /// Maps a percentage threshold to a color for the distance-to-warehouse line. LateUpdate
        /// walks it in enumeration order and takes the first entry whose key is at least the
        /// computed percentage. The last value is used for tiles out of reach and when no key is
        /// large enough.
        /// </summary>
        public Dictionary<int, Color> DistanceToWarehousePercentageToColor = new Dictionary<int, Color>();

        /// <summary>
        /// One-shot request. When set, the next LateUpdate lets each terrain section create water
        /// and reapplies fog to water materials, then clears the flag.
        /// </summary>
        public bool DoCreateWater;
        #endregion

        #region PrivateFields
        /// <summary>
        /// Views looked up by Zenject id. An active NeedsFilter forces a one-tile highlight when
        /// nothing else set a size. An active ClustersFilter also selects a one-tile highlight.
        /// </summary>
        [Inject(Id = EViewType.NeedsFilter)] private LazyInject<IView> NeedsFilter;
        [Inject(Id = EViewType.Clusters)] private LazyInject<IView> ClustersFilter;
        /// <summary>
        /// Last visibility value sent through NotifyGridMaterialVisibleChanged; compared each frame
        /// so the notification fires only when it changes.
        /// </summary>
        private bool IsGridMaterialVisible;

        // Rendering Background Grid
        private List<Vector4> RangesVisualArrayList = new List<Vector4>();
        /// <summary>
        /// Fixed buffer handed to the grid material. DrawRanges copies at most its 1000 entries
        /// into it and logs an error when more ranges were queued.
        /// </summary>
        private Vector4[] RangesArray = new Vector4[1000];
        #endregion


        /// <summary>
        /// Subscribes to the grid controller's interaction-texture event and builds the color
        /// swatch texture before Start binds textures to the grid material.
        /// </summary>
        private void Awake()
        {
            TerrainGridController.OnUpdateInteractionTextureEvent += UpdateInteractionTexture;
            TerrainGridManager.UpdateColorSwatchTexture();
        }

        private void Start()
        {
            // The interaction texture is offset by the lowest tile index times UnitsPerTile.
            // Example: a minimum tile index of -50 with UnitsPerTile 2 gives an offset of -100 on
            // that axis.
            TerrainGridManager.SetGridMaterialTexture(ShaderPropertyIDs.GridTexture, TerrainGridController.InteractionTexture);
            TerrainGridManager.SetGridMaterialTextureOffset(ShaderPropertyIDs.GridTexture,
                new Vector2(TerrainGridController.GetMinTileIndexX * TerrainGridController.UnitsPerTile,
                TerrainGridController.GetMinTileIndexY * TerrainGridController.UnitsPerTile));
            // WorldArea packs (minX, minY, tilesX, tilesY), each multiplied by UnitsPerTile.
            // Example: 200 by 150 tiles with UnitsPerTile 2 give z and w of 400 and 300.
            TerrainGridManager.SetGridMaterialVector(ShaderPropertyIDs.WorldArea,
                new Vector4(TerrainGridController.GetMinTileIndexX * TerrainGridController.UnitsPerTile,
                TerrainGridController.GetMinTileIndexY * TerrainGridController.UnitsPerTile,
                TerrainGridController.GetGlobalTilesCountX * TerrainGridController.UnitsPerTile,
                TerrainGridController.GetGlobalTilesCountY * TerrainGridController.UnitsPerTile));

            // The fog-of-war map gets its own texture scale from the map size and the negated map
            // offset, independent of how the interaction texture is placed.
            TerrainGridManager.SetGridMaterialTexture(ShaderPropertyIDs.FogOfWarTexture, TerrainGridController.TerrainGridFogOfWarController.GetFogOfWarMapTexture());
            TerrainGridManager.SetGridMaterialTextureScale(ShaderPropertyIDs.FogOfWarTexture,
                new Vector2(TerrainGridController.TerrainGridFogOfWarController.FogOfWarMapTextureSize.x, TerrainGridController.TerrainGridFogOfWarController.FogOfWarMapTextureSize.y));
            TerrainGridManager.SetGridMaterialTextureOffset(ShaderPropertyIDs.FogOfWarTexture, -TerrainGridController.TerrainGridFogOfWarController.FogOfWarMapTextureOffset);
        }

        // SECTION: Editing refreshment of materials (can include changing much data in shader)
        private void OnApplicationQuit()
        {
            // Undoes the keyword change made in LateUpdate after water sections were created, but
            // only if the keyword was on at that time; the checks also cover a manager or material
            // that no longer exists at quit.
            if (WaterManager && WaterManager.DefaultWaterMaterial && DefaultWaterMaterialHasShorelineMap)
            {
                WaterManager.DefaultWaterMaterial.EnableKeyword(ShaderPropertyIDs.HAS_SHORELINE_MAP_ON_KEYWORD);
            }
        }

        private void Update()
        {
            // Cursor tracking is skipped while no game is running or while a reload or quit is in
            // progress.
            if (!PC.PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
            {
                return;
            }
            // A cursor over no terrain section yields null, which is stored like any other tile;
            // the assignment only happens on a change.
            PCTerrainGridTile newTile = GetTileAtPos(RTS_Camera.Instance.CursorGroundPos());
            if (TargetTile != newTile)
            {
                TargetTile = newTile;
            }
        }

        /// <summary>
        /// Result of UpdateSelectedClusterRanges for the current frame. UpdateInteractionTexture
        /// also reads it, starting from the tile's cached cluster pixel color while it is true.
        /// </summary>
        private bool WasSomeClusterDisplayed;

        /// <summary>
        /// Applies statistics visible in game (not during edit mode) (e.g. ranges)
        /// Method should be applied before each game frame.
        /// </summary>
        private void LateUpdate()
        {
            // Nothing is drawn until the game is ready and initialized, or while it is disposing.
            // Ranges and lines already queued stay in their lists until a later frame draws them.
            if (!GameManager.IsGameReadyToPlay() || !GameManager.IsGameInitialized() || GameManager.IsGameDisposing())
            {
                return;
            }

            // Per-frame inputs for RefreshTerrainGridMaterial. objectRange, slotsX and slotsY
            // describe the main highlight at highlightedArea; the DepDistrib values and
            // areaForSegregatedDepositDistribHighlight describe a second, separate rectangle. The
            // int.MinValue vectors mean no area has been set.
            int objectRange = 0;
            int slotsX = 0;
            int slotsY = 0;
            bool globalHighlight = false;
            Vector3 highlightedArea = new Vector3(int.MinValue, int.MinValue, int.MinValue);
            Vector2Int highlightedAreaWorldTiles = Vector2Int.one;
            int slotsXDepDistribHighlight = 0;
            int slotsYDepDistribHighlight = 0;
            Vector3 areaForSegregatedDepositDistribHighlight = new Vector3(int.MinValue, int.MinValue, int.MinValue);

            // Electricity, cluster and warehouse ranges are queued first, into the same
            // RangesVisualArrayList as the ranges added below, and DrawRanges sends them all
            // together.
            UpdateElectricityGrids();

            //Update Cluster if in selection mode
            WasSomeClusterDisplayed = UpdateSelectedClusterRanges();
            UpdateWarehousesRanges();

            bool doChangeMaterial = WasSomeClusterDisplayed;
            // The shader's cluster-mode flag is written every frame, so it turns off as soon as a
            // frame queues no cluster range.
            TerrainGridManager.SetGridMaterialInt(ShaderPropertyIDs.ClusterModeOn, WasSomeClusterDisplayed ? 1 : 0);

            // An upgrade preview shows the upgraded building's range around the existing base
            // instance, and the base instance's cluster is used to work out the radius.
            if (TerrainGridSelectionController.UpgradeBuildingWithRangeToVisualizeWithBaseInstance != null)
            {
                PCBuilding buildingWithRangeToVisualize = TerrainGridSelectionController.UpgradeBuildingWithRangeToVisualizeWithBaseInstance.Item1;
                PCBuildingInstance buildingWithRangeToVisualizeBaseInstance = TerrainGridSelectionController.UpgradeBuildingWithRangeToVisualizeWithBaseInstance.Item2;
                objectRange = WorldObjectController.GetRangeRadiusForBuilding(buildingWithRangeToVisualize, buildingWithRangeToVisualizeBaseInstance.ClusterInfo.Cluster);
                highlightedArea = buildingWithRangeToVisualizeBaseInstance.ProvideStructureInstance.VisualPosition;
                // Ranges are passed as radius minus one here and at the other call sites;
                // AddVisualRange may add half a tile back.
                AddVisualRange(highlightedArea.x, highlightedArea.z, objectRange - 1, TerrainGridManager.BuildingServiceReadyToSet.ColorIndex);
            }

            // Placement mode. The footprint and range are only drawn while the current interaction
            // allows building right now, but globalHighlight is set either way.
            if (TerrainGridSelectionController.IsSomethingChosenToBuild() && TerrainGridSelectionController.GetObjectToBuildTransform())
            {
                if (TerrainGridSelectionController.CanBuildNowBecauseOfInteraction())
                {
                    highlightedArea = TerrainGridSelectionController.GetObjectToBuildTransform().position;
                    // Note: This works also for one slot width and height - set to one slot size.
                    slotsX = TerrainGridSelectionController.GetSlotsXAfterRotation();
                    slotsY = TerrainGridSelectionController.GetSlotsYAfterRotation();
                    highlightedAreaWorldTiles = new Vector2Int(slotsX, slotsY);

                    if (BuildingManager.ChosenBuildingToBuild)
                    {
                        // A building's range can depend on a cluster. The specially selected
                        // cluster is used only while a cluster view was displayed this frame;
                        // otherwise null is passed.
                        PCCluster clusterToVisualizeWithUniqueRange = WasSomeClusterDisplayed ? TerrainGridSelectionController.GetSpecialSelectedCluster() : null;
                        objectRange = WorldObjectController.GetRangeRadiusForBuilding(BuildingManager.ChosenBuildingToBuild, clusterToVisualizeWithUniqueRange);
                    }
                    else
                    {
                        // With no building chosen, the chosen item is a logistic road and the road
                        // range rule applies.
                        objectRange = WorldObjectController.GetRangeRadiusForRoad(LogisticManager.ChosenLogisticRoadToBuild);
                    }

                    if (objectRange > 0)
                    {
                        Vector3 centerTilePos = TerrainGridSelectionController.GetCenterPositionForStructureToBuild();
                        AddVisualRange(centerTilePos.x, centerTilePos.z, objectRange - 1, TerrainGridManager.BuildingServiceReadyToSet.ColorIndex);
                        // Reset after queuing so RefreshTerrainGridMaterial receives 0, and this
                        // range appears only through the ranges buffer.
                        objectRange = 0;
                    }
                }
                globalHighlight = true;
            }
            else
            {
                // Not placing anything. The highlight comes from deposit-group and exploration
                // views, then the current selection, then hovering; later blocks overwrite
                // highlightedArea and slot counts set by earlier ones.
                bool depositDistribHighlight = DepositGroupSelectionController.IsActiveView || DepositGroupSelectionController.SelectedDepositGroup != null || TerrainGridSelectionController.ExplorationFlagMode;
                if (DepositGroupSelectionController.IsActiveView || DepositGroupSelectionController.HighlightedDepositGroup != null || DepositGroupSelectionController.SelectedDepositGroup != null || ClustersFilter.Value.IsActiveView() || TerrainGridSelectionController.ExplorationFlagMode)
                {
                    // These views highlight a single tile by default; the branches below can widen
                    // it.
                    slotsX = slotsY = 1;
                }
                if (ClusterDivideSelectionController.IsActiveEditing())
                {
                    globalHighlight = true;
                }

                if (depositDistribHighlight || DepositGroupSelectionController.HighlightedDepositGroup != null)
                {
                    // Half a tile in world units, used to shift the highlight by half a tile.
                    float plusPosition = 0.5f * TerrainGridManager.UnitsPerTile;
                    PCTerrainGridTile centerTile = null;
                    PCTerrainGridTile lastTile = null;
                    if (DepositGroupSelectionController.IsDuringEditing() || TerrainGridSelectionController.ExplorationFlagMode)
                    {
                        // While editing a deposit area or placing an exploration flag, the cursor
                        // ground point anchors the highlight. A zero result falls back to the last
                        // known ground position.
                        highlightedArea = RTS_Camera.Instance.CursorGroundPos();
                        if (highlightedArea.IsZero())
                        {
                            highlightedArea = RTS_Camera.Instance.LastCursorGroundPos;
                        }
                        if (DepositGroupSelectionController.IsDuringEditing() || TerrainGridSelectionController.ExplorationFlagMode)
                        {
                            // Exploration flag: a fixed-radius range from Defaults around the
                            // hovered tile's centre. It is colored available or unavailable by
                            // whether a flag may be set on that tile.
                            if (TerrainGridSelectionController.ExplorationFlagMode && TerrainGridSelectionController.CanHighlightOrSelectSomething())
                            {
                                PCTerrainGridTile targetTile = TerrainGridController.GetSafeTileAtPos(highlightedArea);
                                Vector3 centerTilePosition = targetTile.CenterPosition;

                                AddVisualRange(centerTilePosition.x, centerTilePosition.z, Defaults.Data.ExplorationRange, TerrainGridSelectionController.ExplorationPointsSelectionController.CanSetExplorationFlag(targetTile, true) ? TerrainGridManager.DepositGroupRangeAvailableToSet.ColorIndex : TerrainGridManager.DepositGroupRangeUnavailableToSet.ColorIndex);
                            }
                            else if (DepositGroupSelectionController.CircleRange > 0 && DepositGroupSelectionController.CircleRatherRectangle && DepositGroupSelectionController.AreaSelectionStartTile != null)
                            {
                                Vector3 centerTilePosition = DepositGroupSelectionController.AreaSelectionStartTile.CenterPosition;

                                AddVisualRange(centerTilePosition.x, centerTilePosition.z, DepositGroupSelectionController.CircleRange,
                                    DepositGroupSelectionController.NotAvaiableToGather ? TerrainGridManager.DepositGroupRangeUnavailableToSet.ColorIndex :
                                    DepositGroupSelectionController.NotAvaiableRegionSelected ? TerrainGridManager.DepositGroupRangeUnavailableToSet.ColorIndex :
                                    !DepositGroupSelectionController.IsSomeDepositInNewArea ? TerrainGridManager.DepositGroupRangeUnavailableBecauseOfEmptyArea.ColorIndex :
                                    DepositGroupSelectionController.IsCollideWithAnotherDeposit ? TerrainGridManager.DepositGroupRangeAvailableToSetButCollideWithAnother.ColorIndex :
                                    TerrainGridManager.DepositGroupRangeAvailableToSet.ColorIndex);
                            }

                            // With no start tile yet, a single tile under the cursor is
                            // highlighted; it is shifted by half a tile on both axes except in
                            // exploration mode.
                            if (DepositGroupSelectionController.AreaSelectionStartTile == null)
                            {
                                if (!TerrainGridSelectionController.ExplorationFlagMode)
                                {
                                    highlightedArea.x += plusPosition;
                                    highlightedArea.z += plusPosition;
                                }

                                slotsX = slotsY = 1;
                                TryHighlightTileUnderMouse();
                            }
                            else
                            {
                                // The area's end tile falls back from the committed end to the
                                // proposed end, then to the tile under the cursor. The rectangle
                                // is formed only when one of them exists.
                                lastTile = DepositGroupSelectionController.AreaSelectionEndTile;
                                if (lastTile == null)
                                {
                                    lastTile = DepositGroupSelectionController.AreaSelectionProposedEndTile;
                                }
                                if (lastTile == null)
                                {
                                    lastTile = TerrainGridSelectionController.TargetTile;
                                }
                                if (lastTile != null)
                                {
                                    centerTile = DepositGroupSelectionController.AreaSelectionStartTile;
                                }
                            }
                            globalHighlight = true;
                        }

                        if (centerTile != null && lastTile != null)
                        {
                            // The rectangle centre is the midpoint of the two corner tiles'
                            // centres, and its size counts tiles inclusively. Example: X indices 3
                            // and 6 give slotsX 4; an even count shifts the centre by minus half a
                            // tile on that axis.
                            highlightedArea = (centerTile.CenterPosition + lastTile.CenterPosition) / 2.0f;
                            // Note: This works also for one slot width and height - moving back 0.5F might be optional, if we would like the grid to be centered at the center of a tile
                            slotsX = Mathf.Abs(centerTile.GlobalIndex_X - lastTile.GlobalIndex_X) + 1;
                            slotsY = Mathf.Abs(centerTile.GlobalIndex_Y - lastTile.GlobalIndex_Y) + 1;

                            if (slotsX % 2 == 0)
                            {
                                highlightedArea.x -= plusPosition;
                            }

                            if (slotsY % 2 == 0)
                            {
                                highlightedArea.z -= plusPosition;
                            }

                            highlightedAreaWorldTiles = new Vector2Int(slotsX, slotsY);
                        } 
                    }

                    // A hovered deposit group fills the second rectangle from its stored corner
                    // tiles and leaves the main highlight alone; no even-size shift is applied to
                    // this one.
                    if (DepositGroupSelectionController.HighlightedDepositGroup != null)
                    {
                        centerTile = DepositGroupSelectionController.HighlightedDepositGroup.SelectedArea.Tile1;
                        lastTile = DepositGroupSelectionController.HighlightedDepositGroup.SelectedArea.Tile2;

                        if (centerTile != null && lastTile != null)
                        {
                            areaForSegregatedDepositDistribHighlight = (centerTile.CenterPosition + lastTile.CenterPosition) / 2.0f;
                            // Note: This works also for one slot width and height
                            slotsXDepDistribHighlight = Mathf.Abs(centerTile.GlobalIndex_X - lastTile.GlobalIndex_X) + 1;
                            slotsYDepDistribHighlight = Mathf.Abs(centerTile.GlobalIndex_Y - lastTile.GlobalIndex_Y) + 1;
                        }
                    }
                }

                // A current selection overrides the highlight position. A tile with content also
                // adds its service range and citizen links; an empty tile shows one tile.
                if (TerrainGridSelectionController.GetCurrentSelection(true))
                {                    
                    highlightedArea = TerrainGridSelectionController.GetCurrentSelection(true).position;
                    PCTerrainGridTile currentSelectedTile = TerrainGridSelectionController.GetCurrentSelectedTile();

                    if (currentSelectedTile != null && currentSelectedTile.Content.IsSomeContent())
                    {
                        Vector3 objectCenterPosition = currentSelectedTile.CenterPosition;
                        PCStructureInstance structureInstance = currentSelectedTile.Content.GetStructure();
                        // Default color for a selected object's range. It is replaced below for
                        // building instances that have their own range and for electricity
                        // generators.
                        int colorIndex = TerrainGridManager.BuildingServiceReadyToSet.ColorIndex;
                        if (structureInstance)
                        {
                            objectCenterPosition = structureInstance.VisualPosition;

                            // A selected generator building that is a building instance gets no
                            // range or links here; generator ranges are queued by
                            // UpdateElectricityGrids.
                            bool isSelectedBuildingWithFunctionElectricityGenerator = structureInstance.IsBuildingWithFunction(EFunctionType.EletricalGenerator);
                            if (isSelectedBuildingWithFunctionElectricityGenerator && structureInstance.GetStructureContent() is PCBuildingInstance)
                            {
                                objectRange = 0;
                            }
                            else
                            {
                                PCStructureContent selectedBuildingStructure = structureInstance.GetStructureContent();
                                PCBuildingInstance selectedBuilding = selectedBuildingStructure as PCBuildingInstance;
                                if (selectedBuilding != null)
                                {
                                    // The local functions below capture and overwrite lineColor,
                                    // both positions and destSize. Each successful TrySet call
                                    // therefore prepares exactly one line for
                                    // AddBetweenBuildingsVisualLine.
                                    Color lineColor = ShelterToWorkplaceLineColor;
                                    Vector2Int sourceSize = selectedBuilding.GetSize(), destSize = Vector2Int.one;
                                    Vector3 sourcePositionVector = selectedBuilding.VisualPosition, destinationPositionVector = Vector3.zero;

                                    // Aims the line from the selected building at the workplace:
                                    // the current function's building if there is one, otherwise
                                    // the workforce provider's logistic point structure. Returns
                                    // false for an empty slot, a slot without a provider, or when
                                    // neither target exists.
                                    bool TrySetDestinationByWorkforce(PCCitizenWorkforce workforce)
                                    {
                                        // Null value is empty/free slot
                                        if (!workforce || !workforce.HasWorkforceProvider)
                                        {
                                            return false;
                                        }

                                        sourcePositionVector = selectedBuilding.VisualPosition;
                                        destinationPositionVector = Vector3.zero;
                                        if (workforce.CurrentFunction && workforce.CurrentFunction.BuildingInstance)
                                        {
                                            var destinationBuilding = workforce.CurrentFunction.BuildingInstance.GetStructureInstance();
                                            destinationPositionVector = destinationBuilding.VisualPosition;
                                            destSize = destinationBuilding.SlotsSize;
                                            return true;
                                        }
                                        var logisticPoint = workforce.GetWorkforceProvider().LogisticPoint;
                                        if (!logisticPoint)
                                        {
                                            return false;
                                        }
                                        var structure = logisticPoint.StructureInstance;
                                        if (!structure)
                                        {
                                            return false;
                                        }
                                        destinationPositionVector = structure.VisualPosition;
                                        destSize = structure.SlotsSize;
                                        return true;
                                    }

                                    // Aims the line from the selected building at the residence's
                                    // root building. Returns false for an empty slot, a residence
                                    // not providing shelter, or a residence with no root building.
                                    bool TrySetDestinationByResidence(PCBuildingFunctionModuleCitizensHolder residence)
                                    {
                                        // Null value is empty/free slot
                                        if (!residence || !residence.IsProvidingShelter)
                                        {
                                            return false;
                                        }
                                        sourcePositionVector = selectedBuilding.VisualPosition;
                                        destinationPositionVector = Vector3.zero;
                                        if (residence.RootFunction && residence.RootFunction.BuildingInstance)
                                        {
                                            var destinationBuilding = residence.RootFunction.BuildingInstance.GetStructureInstance();
                                            destinationPositionVector = destinationBuilding.VisualPosition;
                                            destSize = destinationBuilding.SlotsSize;
                                            return true;
                                        }
                                        return false;
                                    }

                                    // Trims both ends to the source and destination footprints,
                                    // then queues a dotted line.
                                    void AddBetweenBuildingsVisualLine()
                                    {
                                        Vector2Int sourceSizeFloat = sourceSize;
                                        Vector2Int destSizeFloat = destSize;
                                        // Hiding the overlap of line and workplace buildings
                                        TrimLineToBuildingEdges(ref sourcePositionVector, sourceSizeFloat, ref destinationPositionVector, destSizeFloat);
                                        AddVisualLine(sourcePositionVector, destinationPositionVector, lineColor, true);
                                    }

                                    // Highlited citizen has priority if he is connected to the building
                                    PCCitizen highlightedCitizen = null;
                                    // The highlighted citizen's link is drawn first, and only for
                                    // a living citizen with both a residence and a workplace. If
                                    // the selected building is that citizen's home, the line goes
                                    // to the workplace; otherwise it goes to the residence.
                                    PCCitizen citizenOfCurrentlySelectedStructure = CitizenManager.HighlightedCitizenSlot;
                                    if (citizenOfCurrentlySelectedStructure && citizenOfCurrentlySelectedStructure.IsAlive() && citizenOfCurrentlySelectedStructure.Residence && citizenOfCurrentlySelectedStructure.Workplace)
                                    {
                                        bool isConnectedToSelectedBuilding = false;
                                        if (citizenOfCurrentlySelectedStructure.Residence.RootFunction && citizenOfCurrentlySelectedStructure.Residence.RootFunction.BuildingInstance == selectedBuilding)
                                        {
                                            isConnectedToSelectedBuilding = TrySetDestinationByWorkforce(citizenOfCurrentlySelectedStructure.Workplace);
                                        }
                                        else
                                        {
                                            isConnectedToSelectedBuilding = TrySetDestinationByResidence(citizenOfCurrentlySelectedStructure.Residence);
                                        }
                                        // Once the highlighted link is queued, the remaining links
                                        // switch to the inactive color. The loops below skip this
                                        // citizen so its link is not drawn twice.
                                        if (isConnectedToSelectedBuilding)
                                        {
                                            lineColor = ShelterToWorkplaceHighlightedCitizenLineColor;
                                            highlightedCitizen = citizenOfCurrentlySelectedStructure;

                                            AddBetweenBuildingsVisualLine();

                                            lineColor = ShelterToWorkplaceInactiveLineColor;
                                        }
                                    }

                                    PCBuildingFunctionModuleCitizensHolder citizensHolderModule = null;
                                    // Shelters and shacks list their residents, so their links go
                                    // to each resident's workplace. Any other building links its
                                    // primary workforce's workers to their homes, and only when
                                    // that workforce is the main workplace assignment.
                                    if (selectedBuilding.ActiveFunction is PCBuildingFunctionCitizenShelter citizenShelterFunction)
                                    {
                                        citizensHolderModule = citizenShelterFunction.CitizensHolderModule;
                                    }
                                    else if (selectedBuilding.ActiveFunction is PCBuildingFunctionCitizenShack citizenShackFunction)
                                    {
                                        citizensHolderModule = citizenShackFunction.CitizensHolderModule;
                                    }
                                    if (citizensHolderModule)
                                    {
                                        foreach (var accommodatedCitizen in citizensHolderModule.AccommodatedCitizens)
                                        {
                                            if (highlightedCitizen != null && accommodatedCitizen.Equals(highlightedCitizen))
                                            {
                                                continue;
                                            }

                                            if (TrySetDestinationByWorkforce(accommodatedCitizen.Workplace))
                                            {
                                                AddBetweenBuildingsVisualLine();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var primaryWorkforce = selectedBuilding.GetPrimaryWorkforce();
                                        if (primaryWorkforce && primaryWorkforce.IsMainCitizenWorkplaceAssigment)
                                        {
                                            foreach (var workingCitizen in primaryWorkforce.WorkingCitizens)
                                            {
                                                if (highlightedCitizen != null && workingCitizen.Equals(highlightedCitizen))
                                                {
                                                    continue;
                                                }

                                                if (TrySetDestinationByResidence(workingCitizen.Residence))
                                                {
                                                    AddBetweenBuildingsVisualLine();
                                                }
                                            }
                                        }
                                    }
                                }

                                // The range comes from the placed structure first. If it has none,
                                // the archetype's range for the cluster on its centre tile is used
                                // with the default color. A positive own range on a building
                                // instance switches to the selected color.
                                objectRange = WorldObjectController.GetRangeRadiusForStructure(structureInstance);
                                if (objectRange <= 0)
                                {
                                    PCBuilding building = structureInstance.GetBuildableArchetype() as PCBuilding;
                                    if (building != null)
                                    {
                                        var clusterOnTile = structureInstance.CenterTile.GetClusterOnTile();
                                        objectRange = WorldObjectController.GetRangeRadiusForBuilding(building, clusterOnTile);
                                    }
                                }
                                else if (selectedBuildingStructure is PCBuildingInstance)
                                {
                                    colorIndex = TerrainGridManager.BuildingServiceSelected.ColorIndex;
                                }

                                // A generator whose content is not a building instance still ends
                                // up here and gets the generator color.
                                if (isSelectedBuildingWithFunctionElectricityGenerator)
                                {
                                    colorIndex = TerrainGridManager.ElectricityViewRangeUnconnectedBuilding.ColorIndex;
                                }
                            }
                        }

                        // Queued as radius minus one, then cleared so RefreshTerrainGridMaterial
                        // gets 0.
                        if (objectRange > 0)
                        {
                            AddVisualRange(objectCenterPosition.x, objectCenterPosition.z, objectRange - 1, colorIndex);
                            objectRange = 0;
                        }

                        // Footprint size in world tiles, taken from the tile's content and used
                        // for the selection rectangle.
                        slotsX = currentSelectedTile.Content.GetContentSlotsXInWorld();
                        slotsY = currentSelectedTile.Content.GetContentSlotsYInWorld();

                        highlightedAreaWorldTiles = new Vector2Int(slotsX, slotsY);
                    }
                    else
                    {
                        slotsX = 1;
                        slotsY = 1;
                    }
                }
                //Highlighted area
                if (TerrainGridSelectionController.CanHighlightOrSelectSomething())
                {
                    // Hovering a tile with content moves the main highlight to the view's centre.
                    // It also sizes the second rectangle from the view, swapping X and Y when the
                    // view's rotation calls for it.
                    PCTerrainGridTile currentTile = TerrainGridSelectionController.GetCurrentHighlightedTileWithObject();
                    if (currentTile != null)
                    {
                        if (currentTile.Content.IsSomeContent())
                        {
                            PCWorldViewBase viewForStructure = WorldViewConstructor.GetViewForStructure(currentTile.Content.GetStructure());
                            if (viewForStructure)
                            {
                                highlightedArea = viewForStructure.CenterPosition;
                                if (viewForStructure.ShouldSwapSlotSizeBecauseOfRotation())
                                {
                                    slotsYDepDistribHighlight = viewForStructure.SlotsSizeInWorld.x;
                                    slotsXDepDistribHighlight = viewForStructure.SlotsSizeInWorld.y;
                                }
                                else
                                {
                                    slotsXDepDistribHighlight = viewForStructure.SlotsSizeInWorld.x;
                                    slotsYDepDistribHighlight = viewForStructure.SlotsSizeInWorld.y;
                                }
                            }
                        }
                    }
                }

                // An active needs filter guarantees at least a one-tile highlight when nothing
                // above set a size.
                if (NeedsFilter.Value.IsActiveView() && slotsX == 0)
                {
                    slotsX = slotsY = 1;
                }
            }

            // Road deconstruction puts the single tile under the cursor into the second rectangle,
            // overriding anything set above, and enables the global highlight.
            if (TerrainGridSelectionController.RoadDeconstructionMode)
            {
                globalHighlight = true;
                PCTerrainGridTile currentTile = TerrainGridController.GetSafeTileAtPos(TerrainGridSelectionController.GetCursorGroundPosition());
                if (currentTile != null)
                {
                    areaForSegregatedDepositDistribHighlight = currentTile.CenterPosition;
                    slotsXDepDistribHighlight = 1;
                    slotsYDepDistribHighlight = 1;
                }
            }

            // Returns true when the grid material changed for this frame's highlight, which counts
            // the overlay as visible.
            if (PCTerrainGridController.RefreshTerrainGridMaterial(TerrainGridManager.TerrainGridMaterialToUpdate_Runtime, highlightedArea, slotsX, slotsY,
                objectRange, areaForSegregatedDepositDistribHighlight, slotsXDepDistribHighlight, slotsYDepDistribHighlight, globalHighlight))
            {
                doChangeMaterial = true;
            }

            // Any queued range also counts the overlay as visible. DrawRanges runs even for an
            // empty list so the material's range count drops to zero, and the list is then cleared
            // for the next frame.
            if (!RangesVisualArrayList.IsNullOrEmpty())
            {
                doChangeMaterial = true;
            }
            DrawRanges(RangesVisualArrayList);
            RangesVisualArrayList.Clear();

            // At most one guide line is added here, in this priority: the managed cluster's
            // transfer line, then a deposit-group move line, otherwise a line from the highlight
            // to the nearest warehouse or matching receiver.
            if (ClusterController.Value.CurrentlyManagedCluster != null && ClusterController.Value.CurrentlyManagedCluster.TransferLine != null)
            {
                AddVisualLine(ClusterController.Value.CurrentlyManagedCluster.TransferLine.Start, ClusterController.Value.CurrentlyManagedCluster.TransferLine.End, ClusterController.Value.CurrentlyManagedCluster.TransferLine.Color);
            }
            else if (DepositGroupSelectionController.IsActiveView && DepositGroupSelectionController.DepositGroupToMove != null && DepositGroupSelectionController.AreaSelectionStartTile != null)
            {
                AddVisualLine(DepositGroupSelectionController.DepositGroupToMove.SelectedArea.GetCenterTile().CenterPosition, DepositGroupSelectionController.AreaSelectionStartTile.CenterPosition, Color.white);
            }
            else if (BuildingManager.ChosenBuildingToBuild != null || BuildingManager.ChosenBuildingToVisualizeDistanceLine != null || (((DepositGroupSelectionController.IsDuringEditing() && DepositGroupSelectionController.AreaSelectionStartTile != null) || TerrainGridSelectionController.ExplorationFlagMode) && TerrainGridSelectionController.CanHighlightOrSelectSomething()))
            {
                PCTerrainGridTile currentTile = TerrainGridController.GetSafeTileAtPos(highlightedArea);
                if (currentTile != null)
                {
                    // A cluster check is requested only while placing a building that cannot
                    // create a cluster. Buildings that can, and all cases with no building chosen,
                    // skip it.
                    bool getClusterContainsIsNeeded = true;
                    bool ignoreTerrainRestrictions = false;
                    if (BuildingManager.ChosenBuildingToBuild != null)
                    {
                        if (BuildingManager.ChosenBuildingToBuild.CanCreateCluster())
                        {
                            getClusterContainsIsNeeded = false;
                        }
                    }
                    else
                    {
                        getClusterContainsIsNeeded = false;
                    }

                    PCLogisticRequestReceiver closestReceiverOfGivenRequestsManager = null;
                    List<PCStructureInstance> warehouseOptions = new List<PCStructureInstance>();
                    Vector3? buildingCenter = null;
                    Vector2Int buildingSize = Vector2Int.one;
                    float bestDistance = float.MaxValue;
                    // Reach used to scale the distance color. Moving a building raises it to
                    // int.MaxValue.
                    int warehouseMaxRange = Defaults.Data.WarehouseRange;

                    // While moving a building, the line joins the building's current position to
                    // the highlight and no warehouse search is made.
                    if (TerrainGridSelectionController.BuildingToMove != null)
                    {
                        buildingCenter = TerrainGridSelectionController.BuildingToMove.VisualPosition;
                        if (TerrainGridSelectionController.BuildingToMove is PCBuildingInstance)
                        {
                            buildingSize = ((PCBuildingInstance)TerrainGridSelectionController.BuildingToMove).GetStructureInstance().SlotsSize;
                        }

                        warehouseMaxRange = int.MaxValue;// no limits during moving
                    }
                    else
                    {
                        // Picks the requests manager whose receivers count as targets. Scavenge is
                        // used while editing a deposit area, explore in exploration-flag mode
                        // (which also drops the active-worker check), and construction otherwise.
                        PCAbstractRequestsManager LineDistancesVisualisationManager = null;
                        ERequestConstrain contstrain = default(ERequestConstrain);
                        bool checkIfActiveCitizenshipIsNeeded = true;
                        if (DepositGroupSelectionController.IsDuringEditing() && DepositGroupSelectionController.AreaSelectionStartTile != null)
                        {
                            LineDistancesVisualisationManager = ScavengeRequestsManager;
                            contstrain = ERequestConstrain.BuildingMustBeProducingScavenger;
                        }
                        else if (TerrainGridSelectionController.ExplorationFlagMode)
                        {
                            LineDistancesVisualisationManager = ExploreRequestsManager;
                            contstrain = ERequestConstrain.BuildingMustHaveUrbanists;
                            checkIfActiveCitizenshipIsNeeded = false;
                        }
                        else
                        {
                            LineDistancesVisualisationManager = ConstructionRequestsManager;
                            contstrain = ERequestConstrain.BuildingMustHaveBuilder;
                        }
                        ignoreTerrainRestrictions = LineDistancesVisualisationManager.IgnoreTerrainRestrictions;
                        // When the manager finds a closest receiver, it is the only option.
                        // Otherwise every created world view is scanned for qualifying warehouses,
                        // plus scavenger camps when the manager is not the construction one.
                        closestReceiverOfGivenRequestsManager = LineDistancesVisualisationManager.GetClosestReceiverForLogisticPoint(currentTile, getClusterContainsIsNeeded, checkIfActiveCitizenshipIsNeeded, contstrain);
                        if (closestReceiverOfGivenRequestsManager != null)
                        {
                            warehouseOptions.Add(closestReceiverOfGivenRequestsManager.LogisticPoint.StructureInstance);
                        }
                        else
                        {
                            var builderPcStructureInstances = WorldViewConstructor.CreatedWorldViews;

                            for (int i = builderPcStructureInstances.Count - 1; i >= 0; i--)
                            {
                                var worldBuildingBuilder = builderPcStructureInstances[i];
                                var content = worldBuildingBuilder.Structure.GetStructureContent();

                                if (content.IsBuilding())
                                {
                                    var function = (content as PCBuildingInstance).ActiveFunction;
                                    bool checkIfStructureShouldBeRegisteredAsWarehouse = false;
                                    if (function is PCBuildingFunctionResourceWarehouse resourceWarehouseFunction)
                                    {
                                        if (checkIfActiveCitizenshipIsNeeded)
                                        {
                                            // With the active-worker check, a warehouse counts
                                            // only if its receiver's workforce total is above
                                            // zero; a null anywhere in the chain makes the
                                            // comparison false.
                                            checkIfStructureShouldBeRegisteredAsWarehouse = resourceWarehouseFunction.RequestHandler?.GetLogisticRequestReceiver()?.RelatedWorkforce?.GetTotalWorkforceCount() > 0;

                                        }
                                        else
                                        {
                                            checkIfStructureShouldBeRegisteredAsWarehouse = true;
                                        }
                                    }
                                    else if (LineDistancesVisualisationManager != ConstructionRequestsManager)
                                    {
                                        if (function is PCBuildingFunctionScavengerCamp scavengerCampFunction)
                                        {
                                            if (checkIfActiveCitizenshipIsNeeded)
                                            {
                                                checkIfStructureShouldBeRegisteredAsWarehouse = scavengerCampFunction.RequestHandler?.GetLogisticRequestReceiver()?.RelatedWorkforce?.GetTotalWorkforceCount() > 0;
                                            }
                                            else
                                            {
                                                checkIfStructureShouldBeRegisteredAsWarehouse = true;                                            
                                            }
                                        }
                                    }
                                    
                                    if (checkIfStructureShouldBeRegisteredAsWarehouse)
                                    {
                                        warehouseOptions.Add(worldBuildingBuilder.Structure);
                                    }
                                }
                            }
                        }
                    }

                    Vector2Int currentTilePos = currentTile.GetLogisticPosition();
                    PCStructureInstance structureInstanceWithBestDistance = null;
                    if (warehouseOptions.Count > 0)
                    {
                        foreach (PCStructureInstance warehouseOption in warehouseOptions)
                        {
                            // Squared distance in logistic tile coordinates. Using <= lets a later
                            // option replace an equally close earlier one. The squared value is
                            // kept for the percentage below.
                            float distance = (warehouseOption.CenterTile.GetLogisticPosition() - currentTilePos).sqrMagnitude;
                            if (distance <= bestDistance)
                            {
                                bestDistance = distance;
                                structureInstanceWithBestDistance = warehouseOption;
                            }
                        }
                        if (structureInstanceWithBestDistance)
                        {
                            buildingCenter = structureInstanceWithBestDistance.VisualPosition;
                            buildingSize = structureInstanceWithBestDistance.SlotsSize;
                        }
                    }
                    if (buildingCenter.HasValue)
                    {
                        Color colorForDistance = Color.white;
                        bool isColorPicked = false;
                        // Unless a building is being moved with the water perk unlocked, two cases
                        // force the last color. One is an unavailable region when terrain
                        // restrictions apply; the other is a missing receiver where a cluster
                        // check was required.
                        if (TerrainGridSelectionController.BuildingToMove == null || TechTreeManager.GetState().ScavnegerCampWaterPerk.IsLocked())
                        {
                            if ((!ignoreTerrainRestrictions && !currentTile.IsOnAvailableRegion(true)) || (closestReceiverOfGivenRequestsManager == null && getClusterContainsIsNeeded))
                            {
                                colorForDistance = DistanceToWarehousePercentageToColor.Values.Last();
                                isColorPicked = true;
                            }
                        }

                        if (!isColorPicked)
                        {
                            foreach (var keyValuePair in DistanceToWarehousePercentageToColor)
                            {
                                // The percentage compares squared distances. Example: range 10 and
                                // a nearest option 5 tiles away give 25 / 100 = 0.25, so 25, and
                                // the first key of at least 25 wins. If no key is large enough,
                                // the last value stays.
                                colorForDistance = keyValuePair.Value;
                                // -1 Removed for old UnitsPerTile = 2 
                                if (keyValuePair.Key >= Mathf.CeilToInt((float)(bestDistance / Mathf.Pow(warehouseMaxRange, 2)) * 100.0f))
                                {
                                    break;
                                }
                            }
                        }

                        // The line runs from the nearest building to the highlight, or to the
                        // hovered tile's centre in exploration mode. The highlight end is trimmed
                        // to the current slot rectangle, or to one tile when slotsY is 0.
                        Vector3 lineStartVector = highlightedArea;
                        if (TerrainGridSelectionController.ExplorationFlagMode)
                        {
                            lineStartVector = currentTile.CenterPosition;
                        }
                        Vector3 lineEndVector = buildingCenter.Value;
                        Vector2Int sourceSize = buildingSize, destinationSize = slotsY > 0 ? new Vector2Int(slotsX, slotsY) : Vector2Int.one;
                        TrimLineToBuildingEdges(ref lineEndVector, sourceSize, ref lineStartVector, destinationSize);

                        AddVisualLine(lineEndVector, lineStartVector, colorForDistance);     
                    }
                }
            }

            // Same flush as for ranges: a non-empty line list counts the overlay as visible,
            // DrawLines always runs, and the list is cleared.
            if (!LinesVisualArrayList.IsNullOrEmpty())
            {
                doChangeMaterial = true;
            }
            DrawLines(LinesVisualArrayList);
            LinesVisualArrayList.Clear();

            // Range highlights on world views are refreshed after ranges and lines have been
            // uploaded.
            WorldViewController.RangesHighlightController.RefreshHighlights();

            bool isAnyWaterSectionCreated = false;
            // Because of short-circuit evaluation, CreateWater runs only while DoCreateWater is
            // set. OnLateUpdate runs for each section every frame.
            foreach (var section in TerrainGridController.TerrainSections)
            {
                bool doCreateWaterSection = DoCreateWater && section.CreateWater();
                if (doCreateWaterSection)
                {
                    isAnyWaterSectionCreated = true;
                }

                bool doCreateGroundSection = false;
                section.OnLateUpdate(ref doCreateGroundSection);
            }

            // After any water section was created, the shoreline-map keyword is switched off on
            // the shared default material, and its earlier state is remembered for
            // OnApplicationQuit.
            if (isAnyWaterSectionCreated && WaterManager.DefaultWaterMaterial.IsKeywordEnabled(ShaderPropertyIDs.HAS_SHORELINE_MAP_ON_KEYWORD))
            {
                DefaultWaterMaterialHasShorelineMap = true;
                WaterManager.DefaultWaterMaterial.DisableKeyword(ShaderPropertyIDs.HAS_SHORELINE_MAP_ON_KEYWORD);
            }

            if (DoCreateWater)
            {
                TerrainGridFogOfWarController.ApplyFogToWaterMaterials();
            }
            DoCreateWater = false;

            // The swatch rebuild is deferred to this point; the flag is cleared before rebuilding.
            if (TerrainGridManager.DoUpdateColorSwatchTexture)
            {
                TerrainGridManager.DoUpdateColorSwatchTexture = false;
                TerrainGridManager.UpdateColorSwatchTexture();
            }

            // Listeners get one notification per switch between showing and hiding the overlay.
            if (IsGridMaterialVisible != doChangeMaterial)
            {
                IsGridMaterialVisible = doChangeMaterial;
                TerrainGridManager.GetState().NotifyGridMaterialVisibleChanged(IsGridMaterialVisible);
            }
        }

        /// <summary>
        /// Shortens a line so each end stops just outside the rectangular footprint of the building
        /// there. Sizes are in tiles and scaled by UnitsPerTile. The boxes are 10000 units tall, so
        /// only X and Z matter. A zero size leaves that end as it is.
        /// </summary>
        private void TrimLineToBuildingEdges(ref Vector3 sourcePositionVector, Vector2 sourceSize, ref Vector3 destinationPositionVector, Vector2 destinationSize)
        {
            // Points that coincide in X and Z give no direction, so the line is left unchanged.
            if (sourcePositionVector.x.IsAlmostEqual(destinationPositionVector.x) && sourcePositionVector.z.IsAlmostEqual(destinationPositionVector.z)) {
                return;
            }

            const float leaveGapSize = 0.2f;
            float unitsPerTile = TerrainGridManager.UnitsPerTile;
            float additionalOffset = leaveGapSize * unitsPerTile;
            Vector3 sourceHidingOffset = sourcePositionVector, destinationHidingOffset = destinationPositionVector;
            // Direction runs from destination toward source. The source ray is cast along it and
            // the destination ray along its opposite, so each ray enters its own building's
            // footprint, behind its start, on the side facing the other end.
            Vector3 direction = (sourcePositionVector - destinationPositionVector).normalized;
            if (sourceSize.IsNotZero())
            {
                var sourcePositionStretchedToWorldSize = sourceSize * unitsPerTile;

                Ray ray = new Ray(sourcePositionVector, direction);
                Bounds bounds = new Bounds(sourcePositionVector, new Vector3(sourcePositionStretchedToWorldSize.x, 10000.0f, sourcePositionStretchedToWorldSize.y));
                if (bounds.IntersectRay(ray, out float distance))
                {
                    // A ray that starts inside the Bounds reports a negative distance, back to where
                    // it enters the box. Each endpoint is moved 0.2 tile past that point, out of
                    // the footprint. Example: UnitsPerTile 2 gives a 0.4 unit gap.
                    Vector3 offsetBeforeIntersection = direction * (distance - additionalOffset);
                    sourceHidingOffset += offsetBeforeIntersection;
                }
            }
            if (destinationSize.IsNotZero())
            {
                var destinationPositionStretchedToWorldSize = destinationSize * unitsPerTile;

                Ray ray = new Ray(destinationPositionVector, -direction);
                Bounds bounds = new Bounds(destinationPositionVector, new Vector3(destinationPositionStretchedToWorldSize.x, 10000.0f, destinationPositionStretchedToWorldSize.y));
                if (bounds.IntersectRay(ray, out float distance))
                {
                    Vector3 offsetBeforeIntersection = -direction * (distance - additionalOffset);
                    destinationHidingOffset += offsetBeforeIntersection;
                }
            }

            // A trimmed end is kept only if it moved no farther than the distance from the
            // original end to the other trimmed end. On close or overlapping footprints, an end is
            // therefore not pushed past the other end.
            if ((sourcePositionVector - sourceHidingOffset).sqrMagnitude <= (sourcePositionVector - destinationHidingOffset).sqrMagnitude)
            {
                sourcePositionVector = sourceHidingOffset;
            }
            if ((destinationPositionVector - destinationHidingOffset).sqrMagnitude <= (destinationPositionVector - sourceHidingOffset).sqrMagnitude)
            {
                destinationPositionVector = destinationHidingOffset;
            }
        }

        /// <summary>
        /// Queues one range as (x, z, radius, color index), with the radius grown by half a tile
        /// when CountRangesFromHalfTile is on. Example: a caller passing range 5 minus one stores
        /// 4, or 4.5.
        /// </summary>
        public void AddVisualRange(float positionX, float positionY, int tileRadius, int colorIndex)
        {
            Vector4 rangeData = new Vector4(positionX, positionY, (TerrainGridManager.CountRangesFromHalfTile ? 0.5f : 0.0f) + tileRadius, colorIndex);
            RangesVisualArrayList.Add(rangeData);
        }

        //
        // VISUALIZED LINES
        //

        [JsonIgnoreClassSerialization]
        public struct LineData
        {
            /// <summary>
            /// One queued line: start and end packed as (x1, z1, x2, z2), plus an RGBA color;
            /// struct equality lets AddVisualLine drop exact duplicates.
            /// </summary>
            public Vector4 lineStartEndCoords;
            public Vector4 lineColor;
        }
        private List<LineData> LinesVisualArrayList = new List<LineData>();
        /// <summary>
        /// Persistent 1000-entry buffers for line colors and coordinates, overwritten by DrawLines.
        /// </summary>
        private Vector4[] LinesColorArray = new Vector4[1000];
        private Vector4[] LinesArray = new Vector4[1000];
        public void AddVisualLine(Vector3 startPos, Vector3 endPos, Color color, bool dotted = false)
        {
            LineData lineData = new LineData();
            lineData.lineStartEndCoords = new Vector4(startPos.x, startPos.z, endPos.x, endPos.z);
            // Alpha is halved, and solid lines add 0.5, so solid lines fall in 0.5 to 1 and dotted
            // ones in 0 to 0.5. Example: alpha 1 gives 1.0 solid or 0.5 dotted; alpha 0.4 gives
            // 0.7 or 0.2.
            float a = color.a * 0.5f;
            if (!dotted)
            {
                a += 0.5f;
            }
            lineData.lineColor = new Vector4(color.r, color.g, color.b, a);

            // Contains compares the struct field by field, so a line queued twice in one frame is
            // stored once; the check is a linear scan of the list.
            if (!LinesVisualArrayList.Contains(lineData))
            {
                LinesVisualArrayList.Add(lineData);
            }
        }

        /// <summary>
        /// Queues one range per cluster entry in each color group and reports whether any was
        /// queued. Returns false without queuing when the cluster controller does not highlight
        /// tiles.
        /// </summary>
        private bool UpdateSelectedClusterRanges()
        {
            if (!ClusterController.Value.TryHighlightTiles())
            {
                return false;
            }

            bool displayedAnyCluster = false;
            var clustersToDraw = ClusterController.Value.GetClustersAvailableToDisplayByColorIndex();
            if (clustersToDraw != null)
            {
                foreach (var colorClustersPair in clustersToDraw)
                {
                    int clustersColor = colorClustersPair.Key;
                    foreach (var clusterData in colorClustersPair.Value)
                    {
                        // Each entry queues a range at the world origin with radius 10000 and the
                        // group's color index; the cluster data itself is not read here.
                        Vector3 clusterPosition = Vector3.zero;
                        int range = 10000;

                        UpdateRange(clusterPosition, range, clustersColor);

                        displayedAnyCluster = true;
                    }
                }
            }
            return displayedAnyCluster;
        }

        /// <summary>
        /// Passes the X and Z of a world position on to AddVisualRange.
        /// </summary>
        private void UpdateRange(Vector3 objectPosition, int range, int colorIndex)
        {
            AddVisualRange(objectPosition.x, objectPosition.z, range, colorIndex);
        }

        /// <summary>
        /// Updates rendered ranges on the selected tile
        /// </summary>
        private void UpdateWarehousesRanges()
        {
            // A null receiver yields null > 0, which is false, so a missing receiver counts as
            // having no workers.
            bool CheckForActiveWorkersIfNeeded(PCLogisticRequestReceiver logisticRequestReceiver)
            {
                return logisticRequestReceiver?.RelatedWorkforce.GetTotalWorkforceCount() > 0;
            }

            // The selected structure becomes the warehouse candidate in two cases. Either its
            // active warehouse or scavenger-camp function is active and has workers, or its
            // archetype is a warehouse or scavenger camp. allowSelectWarehouseCurrentlySelected
            // records only the first case.
            var viewBase = TerrainGridSelectionController.SelectedViewBase;
            PCStructureInstance structureInstanceForCreateWarehouse = null;
            bool allowSelectWarehouseCurrentlySelected = false;
            if (viewBase)
            {
                PCStructureInstance structureInstance = viewBase.GetAsStructureInstance();
                if (structureInstance && structureInstance.TryGetContent(out PCStructureContent content))
                {
                    if (content is PCBuildingInstance buildingInstance)
                    {
                        if (buildingInstance.ActiveFunction is PCBuildingFunctionResourceWarehouse warehouseFunction)
                        {
                            allowSelectWarehouseCurrentlySelected = warehouseFunction.IsActive && CheckForActiveWorkersIfNeeded(warehouseFunction.RequestHandler?.GetLogisticRequestReceiver());
                        }
                        else if (buildingInstance.ActiveFunction is PCBuildingFunctionScavengerCamp scavengerCampFunction)
                        {
                            allowSelectWarehouseCurrentlySelected = scavengerCampFunction.IsActive && CheckForActiveWorkersIfNeeded(scavengerCampFunction.RequestHandler?.GetLogisticRequestReceiver());
                        }
                    }

                    bool isWarehouseCandidate = allowSelectWarehouseCurrentlySelected;
                    if (!isWarehouseCandidate)
                    {
                        PCBuilding buildingArchetype = structureInstance.GetBuildableArchetype() as PCBuilding;
                        isWarehouseCandidate = buildingArchetype != null && buildingArchetype.IsWarehouseOrScavengerCamp();
                    }

                    if (isWarehouseCandidate)
                    {
                        structureInstanceForCreateWarehouse = structureInstance;
                    }
                }
            }

            // Warehouse ranges are shown only while a candidate is selected, something is chosen
            // to build, a deposit-group view is open, or exploration-flag mode is on.
            if (structureInstanceForCreateWarehouse || TerrainGridSelectionController.IsSomethingChosenToBuild() || DepositGroupSelectionController.IsActiveView || TerrainGridSelectionController.ExplorationFlagMode)
            {
                // Rendering markers for building
                if (TerrainGridSelectionController.IsSomethingChosenToBuild() && BuildingManager.ChosenBuildingToBuild && BuildingManager.ChosenBuildingToBuild.IsWarehouseOrScavengerCamp())
                {
                    Vector3 centerTilePos = TerrainGridSelectionController.GetCenterPositionForStructureToBuild();
                    AddVisualRange(centerTilePos.x, centerTilePos.z, Defaults.Data.WarehouseRange, TerrainGridManager.WarehouseBlueprintRangeColorIndex.ColorIndex);
                }

                // Set all warehouse ranges
                foreach (var warehouseReceiver in ConstructionRequestsManager.Receivers)
                {
                    var logisticPoint = warehouseReceiver.LogisticPoint;
                    if (logisticPoint && logisticPoint.StructureInstance && logisticPoint.StructureInstance.BuildingInstance && logisticPoint.StructureInstance.BuildingInstance.ActiveFunction is IPCBuildingFunctionModuleExpeditionHandlerProvider)
                    {
                        continue;
                    }

                    // Color choice: highlighted by default, and selected or inactive-selected for
                    // the selected candidate. Inactive applies whenever the receiver has no
                    // workers, and it overrides the other two.
                    int warehouseRangeIndex = TerrainGridManager.WarehouseRangeHighlightedColorIndex.ColorIndex;
                    Vector3 centerTilePos = logisticPoint.Tile.CenterPosition;
                    PCStructureInstance warehouseStructureInstance = logisticPoint.StructureInstance;
                    if (warehouseStructureInstance)
                    {
                        centerTilePos = warehouseStructureInstance.VisualPosition;

                        if (warehouseStructureInstance == structureInstanceForCreateWarehouse)
                        {
                            if (allowSelectWarehouseCurrentlySelected)
                            {
                                warehouseRangeIndex = TerrainGridManager.WarehouseRangeSelectedColorIndex.ColorIndex;
                            }
                            else
                            {
                                warehouseRangeIndex = TerrainGridManager.InactiveWarehouseRangeSelectedColorIndex.ColorIndex;
                            }
                        }
                    }

                    if (!CheckForActiveWorkersIfNeeded(warehouseReceiver))
                    {
                        warehouseRangeIndex = TerrainGridManager.InactiveWarehouseRangeSelectedColorIndex.ColorIndex;
                    }

                    AddVisualRange(centerTilePos.x, centerTilePos.z, Defaults.Data.WarehouseRange, warehouseRangeIndex);
                }
            }
        }

        /// <summary>
        /// When a generator or an electricity consumer is being placed or is selected, queues
        /// generator ranges for every electricity grid. Each grid is colored by whether that
        /// building would reach it.
        /// </summary>
        private void UpdateElectricityGrids()
        {
            PCBuilding duringBuildingElectricityGeneratorStructure = null;
            int selectedBuildingRange, duringBuildingElectricityGeneratorRange = 0;
            PCBuilding duringBuildingStructureWithElectricityNeed = null;
            // Placement case: a chosen generator records the range of its function. Otherwise, a
            // chosen building whose ProducingElectricity function needs the electricity service
            // counts as a consumer.
            if (TerrainGridSelectionController.IsSomethingChosenToBuild() && BuildingManager.ChosenBuildingToBuild)
            {
                if (BuildingManager.ChosenBuildingToBuild.ContainsFunctionOfType(EFunctionType.EletricalGenerator))
                {
                    duringBuildingElectricityGeneratorStructure = BuildingManager.ChosenBuildingToBuild;
                    duringBuildingElectricityGeneratorRange = duringBuildingElectricityGeneratorStructure.GetRangeByFunction(duringBuildingElectricityGeneratorStructure.GetFunction());
                }
                else
                {
                    var selectedBuildingFunction = BuildingManager.ChosenBuildingToBuild.GetFunctionByType(EFunctionType.ProducingElectricity);
                    if (selectedBuildingFunction != null && selectedBuildingFunction.ServiceNeeded && selectedBuildingFunction.ServiceNeeded == ElectricityGridsManager.ElectricityServiceInstance)
                    {
                        duringBuildingStructureWithElectricityNeed = BuildingManager.ChosenBuildingToBuild;
                    }
                }
            }

            PCBuildingInstance structureGeneratorSelectedBuilding = null;
            PCBuilding structureGeneratorBuilding = null;
            PCBuildingInstance selectedBuildingWithElectricityNeed = null;
            PCBuilding UnselectedBuildingWithElectricityNeed = null;
            PCLogisticPoint selectedBuildingLogisticPoint = null;
            var viewBase = TerrainGridSelectionController.SelectedViewBase;
            var viewStructure = viewBase as PCWorldViewStructure;
            // Finds the building instance behind the selected view: a placed building, the
            // existing instance of a construction, or the instance being deconstructed. Returns
            // null in every other case.
            PCBuildingInstance GetBuildingInstance()
            {
                if (viewStructure.Structure.GetStructureContent() is PCBuildingInstance buildingInstance)
                {
                    return buildingInstance;
                }
                else if (viewStructure.Structure.GetStructureContent() is PCConstructionCommand construction)
                {
                    if (construction.ExistitngInstance != null)
                    {
                        return construction.ExistitngInstance as PCBuildingInstance;
                    }
                }
                else if (viewStructure.Structure.GetStructureContent() is PCDeconstructionCommand deconstruction)
                {
                    if (deconstruction.ExistInstanceToDeconstruct())
                    {
                        return deconstruction.GetInstanceToDeconstruct() as PCBuildingInstance;
                    }
                }

                return null;
            }

            // The selection case mirrors placement. The archetype tells a generator from a
            // consumer, the instance may be null, and the logistic point is kept for distance
            // checks.
            if (viewStructure != null && viewStructure.ExistStructureInstance)
            {
                if (viewStructure.Structure.GetBuildableArchetype() is PCBuilding building)
                {
                    if (building.ContainsFunctionOfType(EFunctionType.EletricalGenerator))
                    {
                        structureGeneratorBuilding = building;
                        structureGeneratorSelectedBuilding = GetBuildingInstance();
                        selectedBuildingLogisticPoint = viewStructure.Structure.LogisticPoint;
                    }
                    else
                    {
                        var buildingFunction = building.GetFunctionByType(EFunctionType.ProducingElectricity);
                        if (buildingFunction != null && buildingFunction.ServiceNeeded && buildingFunction.ServiceNeeded == ElectricityGridsManager.ElectricityServiceInstance)
                        {
                            UnselectedBuildingWithElectricityNeed = building;
                            selectedBuildingWithElectricityNeed = GetBuildingInstance();
                            selectedBuildingLogisticPoint = viewStructure.Structure.LogisticPoint;
                        }
                    }
                }
            }

            // The selected generator's range comes from the instance and falls back to the
            // archetype's when there is no instance or the value is zero or below.
            selectedBuildingRange = structureGeneratorSelectedBuilding ? structureGeneratorSelectedBuilding.GetRangeByFunction(structureGeneratorSelectedBuilding.Building.GetFunction()) : 0;
            if (selectedBuildingRange <= 0 && structureGeneratorBuilding)
            {
                selectedBuildingRange = structureGeneratorBuilding.GetRangeByFunction(structureGeneratorBuilding.GetFunction());
            }

            // With nothing to show, no grid ranges are queued at all.
            if (!duringBuildingElectricityGeneratorStructure && !duringBuildingStructureWithElectricityNeed && !structureGeneratorBuilding && !UnselectedBuildingWithElectricityNeed)
            {
                return;
            }

            foreach (var electricityGrid in ElectricityGridsManager.ElectricityGridsReadOnlyList)
            {
                // Default color when no case below applies; each case first sets the unconnected
                // color and upgrades it when in range.
                int ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeGeneratorBuilding.ColorIndex;
                bool wasBuildingConnected = false;

                bool CheckDuringBuildingIsInRange()
                {
                    return CheckIsInRangeOfAnyGeneratorInThisGrid(TerrainGridSelectionController.GetCenterTileForStructureToBuild().GetLogisticPosition(), duringBuildingElectricityGeneratorRange);
                }

                bool CheckSelectedBuildingIsInRange()
                {
                    return (selectedBuildingLogisticPoint && CheckIsInRangeOfAnyGeneratorInThisGrid(selectedBuildingLogisticPoint.TilePosIndex, selectedBuildingRange));
                }

                // Range test against each generator of this grid. The branch depends on which
                // building variable is set, not on the arguments. A consumer being placed uses the
                // last selected grid coordinates, and a selected consumer uses its structure
                // instance. Any other case compares tile distance with the sum of both radii.
                // Example: radii 3 and 5 reach a generator 7.2 tiles away, since 7.2 <= 8.
                bool CheckIsInRangeOfAnyGeneratorInThisGrid(Vector2Int logisticPosition, int objectRange)
                {
                    foreach (var generator in electricityGrid.Generators)
                    {
                        if (duringBuildingStructureWithElectricityNeed)
                        {
                            if (PCWorldObjectController.IsInRange(generator.GetRange().GetFullRadius(), generator.RootFunction.BuildingInstance.GetStructureInstance().GridCoords, TerrainGridSelectionManager.LastSelectedGridCoords()))
                            {
                                return true;
                            }
                        }
                        else if (selectedBuildingWithElectricityNeed)
                        {
                            if (PCWorldObjectController.IsInRange(generator.GetRange().GetFullRadius(), generator.RootFunction.BuildingInstance.GetStructureInstance().GridCoords, selectedBuildingWithElectricityNeed.GetStructureInstance()))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            float distance = Vector2Int.Distance(logisticPosition, generator.RootFunction.BuildingInstance.LogisticPoint.TilePosIndex);
                            float maxRange = objectRange + generator.GetRange().GetFullRadius();
                            if (distance <= maxRange)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }

                // The first matching case sets this grid's color, in this order: generator being
                // placed, consumer being placed, selected generator instance, selected consumer
                // instance, then the archetype-only forms of each.
                if (duringBuildingElectricityGeneratorStructure)
                {
                    ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeUnconnectedBuilding.ColorIndex;
                    if (CheckDuringBuildingIsInRange())
                    {
                        wasBuildingConnected = true;
                        ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeGeneratorBuilding.ColorIndex;
                    }
                }
                else if (duringBuildingStructureWithElectricityNeed)
                {
                    ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeUnconnectedBuilding.ColorIndex;
                    if (CheckDuringBuildingIsInRange())
                    {
                        wasBuildingConnected = true;
                        ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeConnectedBuilding.ColorIndex;
                    }
                }
                else if (structureGeneratorSelectedBuilding)
                {
                    ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeUnconnectedBuilding.ColorIndex;
                    if (CheckSelectedBuildingIsInRange())
                    {
                        wasBuildingConnected = true;
                        ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeConnectedBuilding.ColorIndex;
                    }
                }
                else if (selectedBuildingWithElectricityNeed)
                {
                    ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeUnconnectedBuilding.ColorIndex;
                    if (CheckSelectedBuildingIsInRange())
                    {
                        wasBuildingConnected = true;
                        ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeRelatedBuilding.ColorIndex;
                    }
                }
                else if (structureGeneratorBuilding)
                {
                    ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeUnconnectedBuilding.ColorIndex;
                    if (CheckSelectedBuildingIsInRange())
                    {
                        wasBuildingConnected = true;
                        ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeConnectedBuilding.ColorIndex;
                    }
                }
                else if (UnselectedBuildingWithElectricityNeed)
                {
                    ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeUnconnectedBuilding.ColorIndex;
                    if (CheckSelectedBuildingIsInRange())
                    {
                        wasBuildingConnected = true;
                        ColorForUnconnectedBuilding = TerrainGridManager.ElectricityViewRangeRelatedBuilding.ColorIndex;
                    }
                }
                
                // Each generator with a positive radius is drawn at radius minus one. When a
                // selected generator instance connects, the grid's other generators use the
                // related color.
                foreach (var generator in electricityGrid.Generators)
                {
                    Vector3 objectCenterPosition = generator.RootFunction.BuildingInstance.LogisticPoint.StructureInstance.VisualPosition;
                    int objectRange = generator.GetRange().GetFullRadius();
                    if (objectRange > 0)
                    {
                        int colorIndex = ColorForUnconnectedBuilding;
                        if (wasBuildingConnected)
                        {
                            if (structureGeneratorSelectedBuilding && generator.RootFunction.BuildingInstance != structureGeneratorSelectedBuilding)
                            {
                                colorIndex = TerrainGridManager.ElectricityViewRangeRelatedBuilding.ColorIndex;
                            }
                        }

                        AddVisualRange(objectCenterPosition.x, objectCenterPosition.z, objectRange - 1, colorIndex);
                    }
                }
            }
        }

        /// <summary>
        /// True for color indices 45 to 57 inclusive; DrawRanges sorts these first.
        /// </summary>
        internal static bool CheckIsColorHalfStepped(float colorIndex)
        {
            return colorIndex >= ClusterColorsStartIndex && colorIndex <= ClusterColorsEndIndex;
        }

        /// <summary>
        /// True for color indices 190 to 195 inclusive; these sort after the 45 to 57 band and
        /// before all other indices.
        /// </summary>
        internal static bool CheckIfColorIsLowStepped(float colorIndex)
        {
            return colorIndex >= WarehouseColorIndex && colorIndex <= InactiveWarehouseColorIndex;
        }

        //
        // VISUALIZED RANGES
        //
        public void DrawRanges(List<Vector4> values)
        {
            if (values != null && values.Count > 0)
            {
                // The sort key is the color index plus 1000, 2000 or 3000 depending on its band.
                // Example: 50 becomes 1050, 192 becomes 2192 and 10 becomes 3010, so the order is
                // 50, 192, 10. The caller's list is sorted in place.
                values.Sort((v1, v2) =>
                {
                    float w1 = v1.w;
                    w1 += CheckIsColorHalfStepped(w1) ? 1000 : CheckIfColorIsLowStepped(w1) ? 2000 : 3000;
                    float w2 = v2.w;
                    w2 += CheckIsColorHalfStepped(w2) ? 1000 : CheckIfColorIsLowStepped(w2) ? 2000 : 3000;
                    return w1.CompareTo(w2);
                });

                // On overflow the error is logged and only the first 1000 sorted entries are sent.
                if (values.Count > RangesArray.Length)
                {
                    Debug.LogError("Too many ranges! Limit: " + RangesArray.Length);
                }

                int valuesCount = Mathf.Min(values.Count, RangesArray.Length);
                // Only the first valuesCount slots are overwritten; the count passed to the
                // manager marks how many entries are current.
                Array.Copy(values.ToArray(), RangesArray, valuesCount);
                TerrainGridManager.UpdateGridMaterialRangesArray(RangesArray, valuesCount);
            }
            else
            {
                TerrainGridManager.UpdateGridMaterialRangesArray(null, 0);
            }
        }

        /// <summary>
        /// Splits queued lines into parallel coordinate and color arrays, caps them at 1000 and
        /// copies them into the persistent buffers before uploading with the count. A null or empty
        /// list clears the lines.
        /// </summary>
        public void DrawLines(List<LineData> values)
        {
            if (values != null && values.Count > 0)
            {
                if (values.Count > LinesArray.Length)
                {
                    Debug.LogError("Too many Lines! Limit: " + LinesArray.Length);
                }

                int valuesCount = Mathf.Min(values.Count, LinesArray.Length);
                Vector4[] rangesArray = new Vector4[valuesCount];
                Vector4[] rangesColorArray = new Vector4[valuesCount];
                for(int i = 0; i < valuesCount; i++)
                {
                    LineData value = values[i];
                    rangesArray[i] = value.lineStartEndCoords;
                    rangesColorArray[i] = value.lineColor;
                }
                Array.Copy(rangesArray, LinesArray, valuesCount);
                Array.Copy(rangesColorArray, LinesColorArray, valuesCount);
                TerrainGridManager.UpdateGridMaterialLinesArray(LinesArray, LinesColorArray, valuesCount);
            }
            else
            {
                TerrainGridManager.UpdateGridMaterialLinesArray(null, null, 0);
            }
        }

        //
        // Helpers
        //

        public PCTerrainGridSectionController GetSectionByPosition(float fx, float fz)
        {
            // Returns the controller's section for a world X/Z position; GetTileAtPos treats a
            // null result as no tile.
            var section = TerrainGridController.GetSectionByPosition(fx, fz, false);
            return section;
        }

        public PCTerrainGridTile GetTileAtPos(Vector3 pos)
        {
            return GetTileAtPos(pos.x, pos.z);
        }
        /// <summary>
        /// Returns null when no section covers the position; otherwise the section resolves the
        /// tile from the global position.
        /// </summary>
        private PCTerrainGridTile GetTileAtPos(float fx, float fz)
        {
            PCTerrainGridSectionController section = GetSectionByPosition(fx, fz);
            if (!section)
            {
                return null;
            }
            return section.GetTileAtGlobalPos(fx, fz);
        }

        #region HighlightingOrSelectionOfTile

        private void TryHighlightTileUnderMouse()
        {
        }

        /// <summary>
        /// Handler for the grid controller's interaction event. Works out a tile's interaction
        /// pixel color and writes it only when it differs from the last one. Outside editing mode,
        /// the blue channel carries availability (1 unavailable, 0 available) on top of the
        /// previous or cluster-cached color. In editing mode, fixed colors are used for
        /// unavailable, available, and available without materials.
        /// </summary>
        private void UpdateInteractionTexture(PCTerrainGridTile tile, bool can, bool haveMaterials, bool doHighlightedByEditingMode)
        {
            PCTerrainGridSectionController section = tile.ParentSection;

            Color lastInteractionTexturePixelColor = tile.LastInteractionTexturePixelColor;
            Color currentInteractionTexturePixelColor = tile.LastInteractionTexturePixelColor;

            if (!can)
            {
                if (!doHighlightedByEditingMode)
                {
                    if (WasSomeClusterDisplayed)
                    {
                        currentInteractionTexturePixelColor = tile.ClusterHighlightCacheData.InteractionPixelColor;
                    }
                    currentInteractionTexturePixelColor.b = 1.0f;
                }
                else
                {
                    currentInteractionTexturePixelColor = TerrainGridManager.BuildingUnavailableTile.GetColorForShader();
                }
            }
            else
            {
                if (!doHighlightedByEditingMode)
                {
                    if (WasSomeClusterDisplayed)
                    {
                        currentInteractionTexturePixelColor = tile.ClusterHighlightCacheData.InteractionPixelColor;
                    }
                    currentInteractionTexturePixelColor.b = 0.0f;
                }
                else if (haveMaterials)
                {
                    currentInteractionTexturePixelColor = TerrainGridManager.BuildingAvailableTile.GetColorForShader();
                }
                else
                {
                    currentInteractionTexturePixelColor = TerrainGridManager.BuildingAvailableButNoMaterialsTile.GetColorForShader();
                }
            }

            // Channel-by-channel comparison with the last written color; an unchanged pixel skips
            // the section notifications and all tile updates.
            if (lastInteractionTexturePixelColor.a != currentInteractionTexturePixelColor.a || lastInteractionTexturePixelColor.r != currentInteractionTexturePixelColor.r || lastInteractionTexturePixelColor.g != currentInteractionTexturePixelColor.g || lastInteractionTexturePixelColor.b != currentInteractionTexturePixelColor.b)
            {
                // The section is told before and after the tile's cached color, frame and
                // highlight mode change, and the tile is then added to the section's set of pixels
                // for selection.
                section.OnInteractionTextureWillBeChanged();

                tile.LastInteractionTexturePixelColor = currentInteractionTexturePixelColor;
                // The cluster cache's blue channel follows the written color, so a later
                // cluster-based color starts from the same availability.
                tile.ClusterHighlightCacheData.InteractionPixelColor.b = currentInteractionTexturePixelColor.b;
                tile.LastInteractionTextureUpdatedAtFrame = Time.frameCount;
                tile.LastInteractionTexturePixelColorAlphaIsZero = currentInteractionTexturePixelColor.a.IsAlmostZero();

                if (doHighlightedByEditingMode)
                {
                    tile.HighlightedByEditingMode = EHighlightByEditingModeType.CanHighlightInEditMode;
                }
                else
                {
                    tile.HighlightedByEditingMode = EHighlightByEditingModeType.CanHighlightInGameMode;
                }
                section.OnInteractionTextureChanged();

                section.InteractionTexturePixelsForSelection.Add(tile);
            }

            // Runs on every call, even when the pixel did not change.
            section.InteractionTextureForSelectionReadyToClear = false;
        }
        #endregion
    }
}
