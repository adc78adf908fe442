/*
 * Creates and maintains a PCWorldViewStructure for each structure instance, and prepares the
 * structure blocks already placed in the scene. Start subscribes to the world object controller,
 * then scans the scene's blocks. When a save is loading, their visuals go back to the
 * WorldViewController pool and the blocks are destroyed. Otherwise the blocks are prepared for
 * play and their visuals rebuilt. Each structure's view is spawned after the terrain is prepared
 * and recorded in both createdWorldViews and WorldViewByStructure. It is bound to the structure's
 * deposit, content and disposal events, and those handlers rebind, destroy or drop the view so the
 * two collections and each structure's cached view reference stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC;
using PC.ViewModels;
using PC.WorldView;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using Zenject;

public class PCWorldViewConstructor : SerializedMonoBehaviour
{
    /// <summary>
    /// Raises StructureCreated and StructureContentReplaced; handlers are added in Start and
    /// removed in OnDestroy.
    /// </summary>
    [SerializeField] PCWorldObjectController worldObjectController;
    [SerializeField, Inject] public PCDepositDefaultsAsset DepositDefaults;
    [SerializeField, Inject] public PCBuildingManager BuildingManager;
    [SerializeField, Inject] public PC.TerrainGrid.PCTerrainGridManager TerrainGridManager;
    [Inject] IGameManager GameManager;
    [SerializeField] PC.TerrainGrid.PCTerrainGridController TerrainGridController;
    [SerializeField] public PCWorldViewController WorldViewController;
    [SerializeField] public PC.TerrainGrid.PCTerrainGridSelectionController TerrainGridSelectionController;
    [SerializeField] private PC.TerrainGrid.PCDepositGroupSelectionController DepositGroupSelectionController;

    /// <summary>
    /// Raised once in OnGameStarted with every block found, after SnappedPosition is set but before
    /// any block is destroyed or prepared.
    /// </summary>
    [SerializeField] PCCoreEventStructureBlockComponentHashSetParameter EventStructureBlockComponentsFound;

    /// <summary>
    /// Lookup from structure to its view, kept in step with createdWorldViews by spawning, content
    /// removal and disposal.
    /// </summary>
    Dictionary<PCStructureInstance, PCWorldViewStructure> WorldViewByStructure;

    private List<PCWorldViewStructure> createdWorldViews;
    public IReadOnlyList<PCWorldViewStructure> CreatedWorldViews => createdWorldViews;

    void Awake()
    {
        createdWorldViews = new List<PCWorldViewStructure>();
        WorldViewByStructure = new Dictionary<PCStructureInstance, PCWorldViewStructure>();
        // Subscribed in Awake and removed again both by the handler itself and in OnDestroy.
        GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
    }

    void Start()
    {
        // Controller events are hooked before the scene blocks are processed in OnGameStarted.
        worldObjectController.StructureCreated += BindStructureView;
        worldObjectController.StructureContentReplaced += RebindStructureContentView;
        OnGameStarted();
    }

    private void OnGameStarted()
    {
        // Gathers blocks found directly and those under road paths; the set keeps a block once
        // even when it is found both ways.
        HashSet<StructureBlockComponent> structureBlockComponents = FindObjectsOfType<StructureBlockComponent>().ToHashSet();
        foreach (RoadPathComponent roadPathComponent in FindObjectsOfType<RoadPathComponent>())
        {
            structureBlockComponents.AddRange(roadPathComponent.GetComponentsInChildren<StructureBlockComponent>());
        }
        foreach (StructureBlockComponent structureBlockComponent in structureBlockComponents)
        {
            // SnappedPosition is later passed by DumpObject into CreateObjectData, so it must hold
            // the block's position before any visual is pooled.
            structureBlockComponent.SnappedPosition = structureBlockComponent.transform.position;
        }

        EventStructureBlockComponentsFound.Invoke(structureBlockComponents);

        bool isGameLoadingFromSave = GameManager.IsGameLoadingFromSave();
        
        foreach (StructureBlockComponent structureBlockComponent in structureBlockComponents)
        {
            // When a save is loading, scene blocks are not kept: VisualData is rebuilt once if
            // missing so any visual can be pooled, then the block's GameObject is destroyed at
            // once and the rest of the loop is skipped.
            if(isGameLoadingFromSave)
            {
                if(!structureBlockComponent.VisualData)
                {
                    structureBlockComponent.Refresh();
                }
                
                if(structureBlockComponent.VisualData)
                {
                    if (!structureBlockComponent.VisualData.VisualObjectTransform.SafeIsUnityNull())
                    {
                        structureBlockComponent.RefreshLayer(false);
                    }

                    DumpObject(structureBlockComponent);
                }
                
                UnityEngine.Object.DestroyImmediate(structureBlockComponent.gameObject);
                continue;
            }
            
            StructureBlockComponent block = structureBlockComponent;
            
            // The flag is captured by the handler: if PrepareForGame raises
            // BeforeCreatingViewEvent, the visual is pooled for a new view and the visual rebuild
            // below is skipped for this block.
            bool wasJustDumped = false;
            block.BeforeCreatingViewEvent += () =>
            {
                DumpObject(block, true);

                wasJustDumped = true;
            };

            structureBlockComponent.PrepareForGame();

            if (!wasJustDumped)
            {
                // Rebuild order matters: VisualData is recreated first, then the model if its
                // transform is gone, then the deposit preview, then the layer, since each later
                // step needs the visual transform.
                if (!structureBlockComponent.VisualData)
                {
                    structureBlockComponent.RecreateVisualData();
                }

                if (structureBlockComponent.VisualData)
                {
                    if(structureBlockComponent.VisualData.VisualObjectTransform.SafeIsUnityNull())
                    {
                        structureBlockComponent.RefreshModel();
                    }
                    if (!structureBlockComponent.VisualData.VisualObjectTransform.SafeIsUnityNull() && structureBlockComponent is ResourcesBlockComponent resourcesBlockComponent)
                    {
                        // The lazy preview setup runs only when the deposit view has no parent
                        // resources block yet, so a deposit already tied to a block is not set up
                        // again.
                        PCWorldViewDeposit worldViewDeposit = structureBlockComponent.VisualData.VisualObjectTransform.GetComponent<PCWorldViewDeposit>();
                            if(worldViewDeposit != null && !worldViewDeposit.ParentResourcesBlockComponent)
                            {
                                worldViewDeposit.InGame_LazySetupPreview(DepositDefaults, BuildingManager, resourcesBlockComponent);
                            }
                    }
                    
                    if (!structureBlockComponent.VisualData.VisualObjectTransform.SafeIsUnityNull())
                    {
                        structureBlockComponent.RefreshLayer(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing but take itself off the event through GameManager, which removes it only if the
    /// event was already invoked.
    /// </summary>
    private void OnGameReadyToPlay()
    {
        GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);
    }

    /// <summary>
    /// Pools a block's live visual when VisualData, its prefab and its transform all exist. The
    /// transform is reparented under this object while keeping its world placement, and its local
    /// rotation, position and scale relative to this object are captured. These go into ObjectData
    /// with the block's size and snapped position, and the ObjectData is returned to the pool with
    /// the negation of forNewView. The block's prefab and transform references are then cleared so
    /// it no longer points at the pooled object.
    /// </summary>
    private void DumpObject(StructureBlockComponent block, bool forNewView = false)
    {
        if (block.VisualData && !block.VisualData.VisualPrefab.SafeIsUnityNull() && !block.VisualData.VisualObjectTransform.SafeIsUnityNull())
            {
                Vector2Int size = block.GetSize();
                block.VisualData.VisualObjectTransform.SetParent(transform, true);
                var rot = block.VisualData.VisualObjectTransform.localRotation;
                var pos =  block.VisualData.VisualObjectTransform.localPosition;
                var scl = block.VisualData.VisualObjectTransform.localScale;
                
                PCWorldViewBase.ObjectData objectData = PCWorldViewBase.CreateObjectData(GameManager, TerrainGridManager, block.VisualData.VisualPrefab, block.SnappedPosition, pos, rot, scl, transform, transform, size.x, size.y, block.PrefabUseLegacyWorldScale(), block.VisualData.VisualObjectTransform.gameObject);
                WorldViewController.ReturnObjectToPool(objectData, !forNewView);

                block.VisualData.VisualPrefab = null;
                block.VisualData.VisualObjectTransform = null;
            }
    }

    /// <summary>
    /// Both collections are set to null here, so no handler of this class may run after
    /// destruction.
    /// </summary>
    private void OnDestroy()
    {
        GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
        worldObjectController.StructureCreated -= BindStructureView;
        worldObjectController.StructureContentReplaced -= RebindStructureContentView;
        createdWorldViews.Clear();
        createdWorldViews = null;
        WorldViewByStructure.Clear();
        WorldViewByStructure = null;
    }

    /// <summary>
    /// Runs once per structure: it unsubscribes before binding so a repeated lazy-initialization
    /// event cannot bind twice. It then marks deposit group selection, billboard clusters and
    /// billboard groups for refresh.
    /// </summary>
    private void LazyBindStructureView(PCStructureInstance structureInstance)
    {
        structureInstance.EventLazyInitizalization -= LazyBindStructureView;
        BindStructureView(structureInstance);
        DepositGroupSelectionController.MarkToRefreshVisuals();
        PC.UI.PCBillboardsClusterManager.MarkToRefresh();
        PC.UI.PCUIBillboardsView.MarkToRefreshGroups();
    }

    /// <summary>
    /// Binding waits for lazy initialization when the structure requires it. Otherwise the one-shot
    /// before-view event is raised and cleared so its handlers run at most once, the view is
    /// spawned and bound without AutoRefresh, and RefreshAfterBuildingFinished performs the refresh
    /// instead.
    /// </summary>
    private void BindStructureView(PCStructureInstance structureInstance)
    {
        if(structureInstance.RequiredLazyInitialization)
        {
            structureInstance.EventLazyInitizalization += LazyBindStructureView;
            return;
        }

        structureInstance.EventNonSerializedBeforeCreatingView?.Invoke();
        structureInstance.EventNonSerializedBeforeCreatingView = null;

        var viewStructure = SpawnNewWorldViewBase(structureInstance);
        if (structureInstance == null)
            return;

        BindToEvents(structureInstance, structureInstance.GetStructureContent(), viewStructure, false);
        
        viewStructure.RefreshAfterBuildingFinished();
        viewStructure.NotifyViewWasRegisteredToStructure(structureInstance);
        PCHeatmapController.MarkToRefresh();
    }

    /// <summary>
    /// The view is found through the old content's structure, and nothing happens if that structure
    /// is gone or has no view. The old content is unbound first so rebinding cannot double any
    /// handler. Null new content means the structure lost its content: the priority elements are
    /// cleared, the view is destroyed and dropped from both collections. Otherwise the view is
    /// bound to the new content, with BindToEvents' default AutoRefresh, and the priority elements
    /// are refreshed.
    /// </summary>
    private void RebindStructureContentView(PCStructureContent oldStructureContent, PCStructureContent newStructureContent)
    {
        PCStructureInstance structureInstance = oldStructureContent.GetStructureInstance();
        if (!structureInstance || !WorldViewByStructure.TryGetValue(structureInstance, out PCWorldViewStructure viewStructure))
            return;

        UnbindFromEvents(structureInstance, oldStructureContent, viewStructure);

        if (newStructureContent == null)
        {
            if (TerrainGridSelectionController)
            {
                TerrainGridSelectionController.RefreshBuildingPriorityViewElements(viewStructure, false);
            }
            viewStructure.TryDestroyObject();
            this.createdWorldViews.Remove(viewStructure);
            this.WorldViewByStructure.Remove(structureInstance);
        }
        else
        {
            BindToEvents(newStructureContent.GetStructureInstance(), newStructureContent, viewStructure);
            if (TerrainGridSelectionController)
            {
                TerrainGridSelectionController.RefreshBuildingPriorityViewElements(viewStructure, true);
            }
        }
        PCHeatmapController.MarkToRefresh();
    }

    /// <summary>
    /// Prepares the terrain under the footprint and asks the WorldViewController for the view,
    /// passing the terrain callback along.
    /// </summary>
    private PCWorldViewStructure SpawnNewWorldViewBase(PCStructureInstance structureInstance)
    {
        PCWorldViewStructure viewStructure = null;

        Vector3 position = structureInstance.VisualPosition;
        PC.TerrainGrid.PCTerrainGridTile centerTile = structureInstance.CenterTile;
        Vector2Int slotsSize = structureInstance.SlotsSize;
        int rotationIndex = structureInstance.RotationIndex;
        IBuildableArchetype archetype = structureInstance.GetBuildableArchetype();
        List<PC.TerrainGrid.PCTerrainGridTile> occupiedTiles = structureInstance.OccupiedTiles;
        Transform parentTransform = transform;

        bool isRoad = archetype != null && (archetype.GetStructureType() == EStructureType.Road || archetype.GetStructureType() == EStructureType.Bridge);
        bool isRegionConnector = isRoad && (archetype as PC.Logistics.PCLogisticRoad).IsRegionsConnector();
        // Tiles are flattened unless the center tile holds a resource or the structure is a
        // region-connector road.
        bool shouldMakeTilesFlat = !centerTile.Content.IsSomeResource() && !isRegionConnector;
        // The third clause repeats the rooftop test already applied above, so together this is
        // true only for a non-resource, non-rooftop center tile, and only for a structure that is
        // neither a road, a bridge nor a movable building.
        bool shouldRefreshSlotsHeight_AfterSetupToTerrain = !centerTile.Content.IsSomeResource()
                                                            && centerTile.DefinitionAsset != PCTilesDefinitionsManager.RoofTopTileDefinitionAsset
                                                            && !((isRoad || (archetype as PCBuilding)?.IsMovable == true) && centerTile.DefinitionAsset != PCTilesDefinitionsManager.RoofTopTileDefinitionAsset)
                                                            && !isRoad;

        Vector3 deltaMoveToAlignLocalPositionOfVisual = Vector2.zero;
        // An even side gets a half-tile offset on that axis: slots (2, 3) give x 0.5 and z 0,
        // slots (3, 3) give no offset.
        if (slotsSize.x % 2 == 0)
        {
            deltaMoveToAlignLocalPositionOfVisual.x = 0.5f;
        }
        if (slotsSize.y % 2 == 0)
        {
            deltaMoveToAlignLocalPositionOfVisual.z = 0.5f;
        }

        Action onEnterGroundRefreshedCallBack = TerrainGridController.PrepareTerrainForNewObject(slotsSize, position, centerTile, deltaMoveToAlignLocalPositionOfVisual, shouldRefreshSlotsHeight_AfterSetupToTerrain, shouldMakeTilesFlat, structureInstance.ShouldSwapSlotSizeBecauseOfRotation());
        viewStructure = WorldViewController.CreateViewStructure(centerTile, position, rotationIndex, slotsSize, parentTransform, structureInstance, occupiedTiles, onEnterGroundRefreshedCallBack);
            
        // Only square roads and bridges follow the ground normal, for example 1×1 but not 1×2.
        viewStructure.AlignObjectToGroundNormal = isRoad && slotsSize.x == slotsSize.y;
        viewStructure.IsRoadConnector = isRegionConnector;

        // Caches the view on the structure so GetViewForStructure can skip the dictionary; the
        // indexer below replaces any earlier entry for the same structure.
        structureInstance.WorldViewStructureHelperObject = viewStructure;

        this.createdWorldViews.Add(viewStructure);
        this.WorldViewByStructure[structureInstance] = viewStructure;

        return viewStructure;
    }

    /// <summary>
    /// Subscribes this object's handlers to the structure's events, then binds the view to the
    /// structure, to the content by runtime type, and to the deposit. The three type checks are
    /// independent, so every matching bind runs. Each call adds the handlers again, so callers must
    /// pair it with UnbindFromEvents to avoid duplicates.
    /// </summary>
    private void BindToEvents(PCStructureInstance structureInstance, PCStructureContent content, PCWorldViewStructure viewStructure, bool refresh = true)
    {
        structureInstance.EventNonSerializedDepositInstanceChanged += OndepositChangedInstance;
        structureInstance.EventNonSerializedContentChanged += OnContentChanged;
        structureInstance.WorldObjectDisposedListeners += OnStructureInstanceDisposed;

        viewStructure.BindToStructureInstance(structureInstance);

        if(content is PCConstructionProductionCycleCommand constructionCommand)
        {
            viewStructure.BindConstructionProductionCycleCommand(constructionCommand);
        }
        if(content is PCDeconstructionProductionCycleCommand deconstructionCommand)
        {
            viewStructure.BindPCDeconstructionProductionCycleCommand(deconstructionCommand);
        }
        if (content is PCBuildingInstance buildingInstance)
        {
            viewStructure.BindPCBuildingInstance(buildingInstance);
        }

        viewStructure.BindDepositInstance(structureInstance);

        if (refresh)
            viewStructure.AutoRefresh();
    }

    /// <summary>
    /// Takes the same path as the controller's StructureContentReplaced.
    /// </summary>
    private void OnContentChanged(PCStructureContent oldContent, PCStructureContent newContent)
    {
        RebindStructureContentView(oldContent, newContent);
    }

    /// <summary>
    /// Refreshes priority elements for the view owning the new deposit; the old deposit is not
    /// used.
    /// </summary>
    private void OndepositChangedInstance(PCResourceDepositInstance oldDepot, PCResourceDepositInstance newInstance)
    {
        if (TerrainGridSelectionController)
        {
            TerrainGridSelectionController.RefreshBuildingPriorityViewElements(GetViewForStructure(newInstance.GetStructureInstance()), true);
        }
    }

    /// <summary>
    /// Mirrors BindToEvents step by step so every subscription and binding made there is undone.
    /// </summary>
    private void UnbindFromEvents(PCStructureInstance structureInstance, PCStructureContent content,  PCWorldViewStructure viewStructure)
    {
        structureInstance.EventNonSerializedDepositInstanceChanged -= OndepositChangedInstance;
        structureInstance.EventNonSerializedContentChanged -= OnContentChanged; 
        structureInstance.WorldObjectDisposedListeners -= OnStructureInstanceDisposed;

        viewStructure.UnbindStructureInstance(structureInstance);

        if (content is PCConstructionProductionCycleCommand constructionCommand)
        {
            viewStructure.UnbindConstructionProductionCycleCommand(constructionCommand);
        }
        if (content is PCDeconstructionProductionCycleCommand deconstructionCommand)
        {
            viewStructure.UnbindPCDeconstructionProductionCycleCommand(deconstructionCommand);
        }
        if (content is PCBuildingInstance buildingInstance)
        {
            viewStructure.UnbindPCBuildingInstance(buildingInstance);
        }

        viewStructure.UnbindDepositInstance(structureInstance);
    }

    /// <summary>
    /// If obj is not a structure, the cast yields null and so does the view lookup. The list
    /// removal is still attempted, the map is changed only for a live structure, and the view is
    /// unbound through its own Structure when it still has one.
    /// </summary>
    private void OnStructureInstanceDisposed(PCWorldObject obj)
    {
        var structureInstance = obj as PCStructureInstance;
        var viewStructure = GetViewForStructure(structureInstance);

        if (TerrainGridSelectionController)
        {
            TerrainGridSelectionController.RefreshBuildingPriorityViewElements(viewStructure, false);
        }
        this.createdWorldViews.Remove(viewStructure);

        //Dictionary operations help to avoid NullReferenceException after loading a save file
        if (structureInstance)
        {
            this.WorldViewByStructure.Remove(structureInstance);
        }
        if(viewStructure && viewStructure.ExistStructureInstance)
        {
            UnbindFromEvents(viewStructure.Structure, viewStructure.Structure.GetStructureContent(), viewStructure);
        }
        PCHeatmapController.MarkToRefresh();
    }

    /// <summary>
    /// The structure's cached view is trusted only when that view points back to the same
    /// structure. Otherwise the dictionary is used and a hit refreshes the cache. A null or
    /// destroyed structure, or one with no view, gives null.
    /// </summary>
    public PCWorldViewStructure GetViewForStructure(PCStructureInstance structureInstance)
    {
        if (structureInstance.SafeIsUnityNull())
            return null;

        //opt
        if (structureInstance.WorldViewStructureHelperObject is PCWorldViewStructure viewStructureOpt && viewStructureOpt.Structure == structureInstance)
            return viewStructureOpt;

        if (!this.WorldViewByStructure.TryGetValue(structureInstance, out PCWorldViewStructure viewStructure))
            return null;

        structureInstance.WorldViewStructureHelperObject = viewStructure;
        return viewStructure;
    }
}
