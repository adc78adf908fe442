/*
 * Builds and drives the scene view of one placed structure: its prefab meshes, visibility, colours
 * and emission, construction progress, effects and the billboards shown above it. The nested
 * Factory makes the GameObject and lets Zenject fill the injected fields, and Initialize then
 * attaches the structure instance, creates the event and quest billboard holders and subscribes to
 * the global game-event and quest location controllers. The Bind and Unbind methods connect
 * commands, production cycles, workforces, usage slots and deposits to handlers that mostly mark
 * billboards, progress or prefab modificators for a later refresh rather than redrawing at once.
 * Which billboards appear depends on which injected UI view is active (default, building priority,
 * needs filter or deposit group). Neighbour-dependent prefab variants are queued in a static set
 * and processed together by UpdateAllWaitingPrefabModificators, and OnDestroy removes the
 * subscriptions and clears the references.
 */
using System;
using System.Collections.Generic;
using Junkhive.Audio;
using Newtonsoft.Json;
using PC.GameEvents;
using PC.TerrainGrid;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
using System.Linq;
using PC.Buildings;
using PC.Citizens;
using PC.Extensions;
using PC.Logistics;
using Sirenix.Utilities;
using DG.Tweening;
using PC.Quests;
using PC.TechTree;
using PC.UI.Audio;
using VM;
using Zenject;

namespace PC.WorldView
{
    /// <summary>
    /// SelectionBase makes a click on any child mesh in the Unity scene view select this object.
    /// The class is the view for one structure instance and implements IWorldPointForUIProvider by
    /// returning its own transform.
    /// </summary>
    [SelectionBase]
    public class PCWorldViewStructure : PCWorldViewBase, IWorldPointForUIProvider
    {
        /// <summary>
        /// Zenject factory keyed by a name string; every structure view should be created through
        /// it so that the [Inject] fields below are filled in.
        /// </summary>
        public class Factory : PlaceholderFactory<string, PCWorldViewStructure>
        {
            /// <summary>
            /// Container used to instantiate the component, so the new view goes through the same
            /// dependency injection as the rest of the scene.
            /// </summary>
            private readonly DiContainer container;

            
            public Factory(DiContainer container)
            {
                this.container = container;
            }

            public override PCWorldViewStructure Create(string name)
            {
                // Creates a new GameObject with the given name, adds this component to it and
                // injects its fields in one step.
                PCWorldViewStructure structure = container.InstantiateComponentOnNewGameObject<PCWorldViewStructure>(name);
                // Marks the new GameObject static before it is returned to the caller.
                structure.gameObject.isStatic = true;
           
                return structure;
            }
        }

        #region Injects

        /// <summary>
        /// The fields in this region are filled by Zenject after the component is created, so none
        /// of them can be used before injection has happened.
        /// </summary>
        [Inject]
        private PCTerrainGridSelectionController TerrainGridSelectionController;
        
        [Inject]
        private PCPathLinesController PathLinesController;
         
        [Inject]
        private PCDepositGroupSelectionController DepositGroupSelectionController;

        [Inject]
        private PCDepositDefaultsAsset DepositDefaults;

        [Inject]
        private PC.UI.PCBillboardDefaultsAsset BillboardDefaults;

        [Inject]
        private PC.TechTree.PCTechTreeManager TechTreeManager;
        
        [Inject]
        private PCDefaults Defaults;

        [Inject]
        private PCGameEventsManager GameEventsManager;
        
        [Inject]
        private PCQuestManager QuestManager;
        #endregion

        /// <summary>
        /// Lazily resolved UI views, each selected by its view id. The billboard and layer code
        /// asks them IsActiveView to decide which rules apply. OnDestroy sets all four to null, so
        /// any code that reads Value after destruction throws.
        /// </summary>
        [Inject(Id = UI.EViewType.BuildingPriority)]
        private LazyInject<UI.IView> BuildingPriorityView;
        [Inject(Id = UI.EViewType.NeedsFilter)]
        private LazyInject<UI.IView> NeedsFilterView;
        [Inject(Id = UI.EViewType.Default)]
        private LazyInject<UI.IView> DefaultView;
        [Inject(Id = UI.EViewType.DepositGroup)]
        private LazyInject<UI.IView> DepositGroupFilterView;

        #region GatheringWorkforce

        /// <summary>
        /// Last requested state of the resource-gathering workforce billboard. It is set in
        /// OnResourceGatheringWorkforceChanged and reset to false whenever billboards are hidden,
        /// the production cycle is rebound or the default view is left, so a visibility change
        /// re-shows only what was really active.
        /// </summary>
        private bool GatheringWorkforceActive = false;
        

        #endregion

        #region Highlight

        /// <summary>
        /// The range highlight requested now. It is compared each update with
        /// PrevHighlightedByRange so that the enable and disable events fire once per change
        /// instead of every frame.
        /// </summary>
        public PCBuildingRange.RangeType? HighlightedByRange = null;
        public PCBuildingRange.RangeType? PrevHighlightedByRange = null;
       
        /// <summary>
        /// Cached emission state that lets UpdateRenderersEmission skip identical requests. It
        /// starts inactive, black and at intensity 1.5.
        /// </summary>
        private bool CurrentRendererEmissionActive;
        private Color CurrentRendererEmissionColor = Color.black;
        private float CurrentRendererEmissionIntensity = 1.5f;
        
        /// <summary>
        /// Shared colour presets for range highlighting; the public instance field
        /// HighlightActiveRangeColor below is the one actually scaled for the active range.
        /// </summary>
        public static Color HighlightActiveRangeColorServiceUser = new Color(0,0,0.7f);
        public static Color HighlightActiveRangeColorServiceGiver = new Color(0.35f, 0.35f, 0);
        /// <summary>
        /// Colour used for FullRange and any other range type, scaled by the highlight delta.
        /// </summary>
        private static Color HighlightFullRangeColor = new Color(0.2f,0.2f,0.2f);
        
        /// <summary>
        /// Base colour for the ActiveRange highlight; OnUpdateHighlightByRange multiplies it by the
        /// delta it receives.
        /// </summary>
        public Color HighlightActiveRangeColor;
        
        /// <summary>
        /// Raised by OnUpdateHighlightByRange when a highlight type appears or changes, and when it
        /// is cleared.
        /// </summary>
        public event Action<PCBuildingRange.RangeType> OnHighlightEnabledEvent;
        public event Action OnHighlightDisabledEvent;

        #endregion

        /// <summary>
        /// Deposit view found among the children when a deposit instance is attached; layer, mesh
        /// colour and emission changes are forwarded to it when it exists.
        /// </summary>
        public PCWorldViewDeposit ViewDeposit;

        private Transform WorldPointForUI;

        /// <summary>
        /// Last billboard created by RefreshModuleInfoBillboard. Its click handler is removed
        /// before every refresh so handlers do not pile up on a reused billboard.
        /// </summary>
        [SerializeField] private PCBillboardData ModuleInfoBillboard;

        /// <summary>
        /// Computed once at the end of Initialize: the icon of the deposit's first resource, or the
        /// generic collection-area icon when there is no deposit or resource.
        /// </summary>
        private Sprite CachedDefaultDepositResourceIcon;

        /// <summary>
        /// Events and quest markers each get their own billboard set, parented to holder objects
        /// created in Initialize, so they can be shown and hidden apart from the main Billboards.
        /// </summary>
        private PCBillboards DelayedEventsBillboards;
        private PCBillboardData DelayedEventsBillboardsData;
        private PCBillboards QuestConditionsBillboards;
        private PCBillboardData QuestConditionsBillboardsData;

        /// <summary>
        /// Delayed game events that target this structure, in the order they were registered. The
        /// first one drives the fill value and the click action, and while the list has entries,
        /// quest markers and the module info billboard stay hidden.
        /// </summary>
        private List<PCGameEventInstance> DelayedEventInstancesForMarkersList = new List<PCGameEventInstance>();
        /// <summary>
        /// Quest conditions that target this structure, keyed by condition id, with their quest and
        /// marker type. Entries stay here while their billboard is hidden behind an event so they
        /// can be shown again later.
        /// </summary>
        private Dictionary<string, Tuple<PCQuest, PCQuestsLocationController.MarkerType>> QuestConditionsForMarkersDictionary = new Dictionary<string, Tuple<PCQuest, PCQuestsLocationController.MarkerType>>();

        /// <summary>
        /// Function that was active when last checked; kept so its needed-service billboard can be
        /// removed when the building switches function.
        /// </summary>
        private PCBuildingFunctionAbstract CurrentActiveFunction;

        #region Injectable properties

        /// <summary>
        /// True while a structure instance is attached; Structure falls back to the tile lookup
        /// when this is false.
        /// </summary>
        public bool ExistStructureInstance
        {
            get => _StructureInstance != null;
        }

        [SerializeField] private PCStructureInstance _StructureInstance;
        [SerializeField] private PCBuildingDerelictModulesController _DerelictController;

        public PCBuildingDerelictModulesController DerelictController
        {
            get => _DerelictController;
        }

        public PC.TerrainGrid.PCTerrainGridSelectionController GetGridSelectionController()
        {
            return TerrainGridSelectionController;
        }

        #endregion

     

        /// <summary>
        /// Returns the attached instance. Without one it logs an error, leaving out the name once
        /// the view is destroyed, and falls back to the structure stored in the grid tile's
        /// content.
        /// </summary>
        public PCStructureInstance Structure
        {
            get
            {
                if (ExistStructureInstance) return _StructureInstance;
                Debug.LogError("No _StructureInstance " + (Destroyed ? "" : name));

                return TerrainGridTile.Content.GetStructure();
            }
        }

        /// <summary>
        /// Platform roads are stored in a separate platform slot of the tile; every other
        /// structure, and the case without an instance, uses the regular structure slot.
        /// </summary>
        public PCTerrainGridTile.TileStructureData GetTileStructureData()
        {
            if (_StructureInstance)
            {
                if (_StructureInstance.GetBuildableArchetype() is PCLogisticRoad road && road.IsPlatform())
                    return TerrainGridTile.Content.TilePlatformStructure;
            }
            return TerrainGridTile.Content.TileStructure;
        }

        public bool AnyEventsMarkedOnStructure
        {
            get => DelayedEventInstancesForMarkersList.Any();
        }
        
        
        #region ViewVisibility

        /// <summary>
        /// Production cycle this view is currently subscribed to: a construction or deconstruction
        /// cycle, or the building's module production cycle. The Bind methods replace it and
        /// UnbindProductionCycle clears it.
        /// </summary>
        public PCProductionCycle ProductionCycle = null;
        
        /// <summary>
        /// Submodule whose finished-cycle event is bound, kept so the binding can be removed again.
        /// </summary>
        private PCBuildingFunctionModuleProductionSubmodule ProductionSubmodule = null;

        /// <summary>
        /// Call once after creation. The instance is stored before anything else so that Structure
        /// reads it here rather than the tile fallback.
        /// </summary>
        public void Initialize(PCTerrainGridController terrainGridController, Vector3 realPosition,PCTerrainGridTile centerTile, int rotationIndex, Vector2Int slotsSizeInWorld, Transform root, PCStructureInstance structureInstance)
        {
            _StructureInstance = structureInstance;
            BaseInitialize(terrainGridController, realPosition, centerTile, rotationIndex, slotsSizeInWorld, root);
            
            // Only buildings get point-of-interest billboards and a derelict controller reference;
            // other structures keep a null controller, which makes IsDerelict false.
            if ((Structure.GetStructureContent() is PCBuildingInstance buildingInstance))
            {
                CheckAndSetPointOfInterest(buildingInstance);
                _DerelictController = buildingInstance.DerelictModulesController;
            }

            #region GameEvent/QuestsMarkers

            // Holder objects sit at local zero under this view, so the event and quest billboards
            // follow it.
            GameObject billboardEventHolder = new GameObject("EventBillboards"); 
            billboardEventHolder.SetParent(transform);
            billboardEventHolder.transform.localPosition = Vector3.zero;
            
            DelayedEventsBillboards = new PCBillboards();
            DelayedEventsBillboards.Initialize(WorldViewController,billboardEventHolder.transform,1);

            GameObject billboardQuestHolder = new GameObject("QuestBillboards"); 
            billboardQuestHolder.SetParent(transform);
            billboardQuestHolder.transform.localPosition = Vector3.zero;
            
            QuestConditionsBillboards = new PCBillboards();
            QuestConditionsBillboards.Initialize( WorldViewController,billboardQuestHolder.transform,1);

            // These controllers are global, so every structure view receives every registration;
            // the handlers drop calls for other structures. OnDestroy removes the subscriptions
            // unless the game is reloading or quitting.
            GameEventsManager.GetState().TimeoutsController.EventNonSerializedStructureLocationTargetRegistered += ShowEventBillboard;
            GameEventsManager.GetState().TimeoutsController.EventNonSerializedStructureLocationTargetUnregistered += HideEventBillboard;
            
            QuestManager.GetState().LocationController.EventNonSerializedStructureLocationTargetRegistered += ShowQuestBillboard;
            QuestManager.GetState().LocationController.EventNonSerializedStructureLocationTargetUnregistered += HideQuestBillboard;
            #endregion

            // Service and function-change handlers are bound to the building present now;
            // StructureInstanceOnContentChangedEvent moves them when the content is replaced.
            if (_StructureInstance.BuildingInstance)
            {
                _StructureInstance.BuildingInstance.ServiceProvidedEvent += OnServiceProvidedEvent;
                _StructureInstance.BuildingInstance.EventFunctionActivated += OnBuildingModeChanged;
                CurrentActiveFunction = _StructureInstance.BuildingInstance.ActiveFunction;
            }

            if (_StructureInstance)
            {
                _StructureInstance.EventNonSerializedContentChanged += StructureInstanceOnContentChangedEvent;
            }

            // Cached last, after the instance is set, because the lookup reads the structure's
            // deposit.
            CachedDefaultDepositResourceIcon = GetFirstResourceIconFromResourceDeposit();
        }

        #endregion
        
        /// <summary>
        /// Construction and deconstruction progress events only set a flag; the progress is applied
        /// here, at most once per late update, before the base late update runs.
        /// </summary>
        public override void OnLateUpdate()
        {
            UpdateStructureVisualisations();

            base.OnLateUpdate();
        }

        /// <summary>
        /// Moves the service and function handlers from the old content to the new one. Only
        /// building contents carry them, so switching from a command to a building adds them and
        /// switching away removes them.
        /// </summary>
        private void StructureInstanceOnContentChangedEvent(PCStructureContent prevContent, PCStructureContent currentContent)
        {
            if (prevContent)
            {
                if (prevContent is PCBuildingInstance buildingInstance)
                {
                    buildingInstance.ServiceProvidedEvent -= this.OnServiceProvidedEvent;
                    buildingInstance.EventFunctionActivated -= this.OnBuildingModeChanged;
                }
            }

            if (currentContent is PCBuildingInstance currentBuildingInstance)
            {
                CurrentActiveFunction = currentBuildingInstance.ActiveFunction;
                currentBuildingInstance.ServiceProvidedEvent += this.OnServiceProvidedEvent;
                currentBuildingInstance.EventFunctionActivated += this.OnBuildingModeChanged;
                // Tells ambient listeners, with true, that the structure now holds a building.
                EventBaseAmbientPlay?.Invoke(true);
            }
        }

        /// <summary>
        /// Both arguments are ignored; any service change rebuilds the needed-service billboard
        /// from the current state.
        /// </summary>
        private void OnServiceProvidedEvent(string serviceId, bool isProvided)
        {
            RefreshNeededServiceBillboard();
        }

        /// <summary>
        /// The previous function's needed-service billboard is removed before the function is
        /// switched; otherwise it would stay after the new function stops needing that service.
        /// </summary>
        private void OnBuildingModeChanged()
        {
            if (CurrentActiveFunction && CurrentActiveFunction.NeededService)
            {
                Billboards.RemoveServiceBillboard(CurrentActiveFunction.NeededService);
            }
            
            CurrentActiveFunction = _StructureInstance.BuildingInstance.ActiveFunction;

            RefreshNeededServiceBillboard();
            
            if (!_StructureInstance || !_StructureInstance.BuildingInstance)
            {
                return;
            }
            
            PCBuildingInstance buildingInstance = _StructureInstance.BuildingInstance;
                
            var allowsExtendedShifts = buildingInstance.Building.Asset.Data.AllowsExtendedShifts;
            
            var workforces = buildingInstance.GetWorkforces();

            // Unbinding and then binding the same workforces resets the emergency-shift display to
            // off; BindToWorkforce turns it on again if a shift is already running. Because each
            // subscription is removed before it is added, the handlers are not doubled.
            UnbindFromWorkforce(workforces, allowsExtendedShifts);
            BindToWorkforce(workforces, allowsExtendedShifts);
        }

        /// <summary>
        /// Keeps the structure instance's rotation in step with the view; the prefab modificator
        /// callback uses this when a neighbour forces a new orientation.
        /// </summary>
        protected override void UpdateRotationIndex(int newRotationIndex)
        {
            base.UpdateRotationIndex(newRotationIndex);
            _StructureInstance.SetRotationIndex(newRotationIndex);
        }


        //Trigger when sonar tech tree, scavenger camp is build
       
        private void OnSonarUnlocked(PCTechTreePerk perk)
        {
            // Sonar unlock can lift the visibility lock, so visibility is recomputed.
            RefreshVisibility();
        }

        

        /// <summary>
        /// A scavenger camp added or removed can change whether a locked building is within range,
        /// so visibility is recomputed.
        /// </summary>
        private void OnScavengerCampChanged(PCBuildingInstance buildingInstance)
        {
            RefreshVisibility();
        }
        
        /// <summary>
        /// Shows or hides the view's objects for buildings flagged HiddenInFog or VisibilityLock. A
        /// fogged building passes once its visibility is anything but Invisible. A locked building
        /// also needs the sonar perk unlocked and a scavenger camp within WarehouseRange tiles.
        /// While a condition fails, the method subscribes to the one event that could change the
        /// answer and is called again from it. Structures without a building, or with neither flag,
        /// return before any object is touched.
        /// </summary>
        private void RefreshVisibility()
        {
            // The tile may not be assigned yet when this runs early, so it is looked up from the
            // view's position.
            if (TerrainGridTile == null)
                TerrainGridTile = PCTerrainGridController.Instance.GetTileAtPos(transform.position);
                
            PCStructureInstance tileStructure =  Structure;

            if (tileStructure == null)
                return;
            
            if (!(tileStructure.GetStructureContent() is PCBuildingInstance buildingInstance))
                return;

            bool hiddenInFog = buildingInstance.Building.Asset.Data.HiddenInFog;
            bool visibilityLock = buildingInstance.Building.Asset.Data.VisibilityLock;
            
            if (!hiddenInFog && !visibilityLock)
                return;

            bool visibilityPassed = true;
                
            if (hiddenInFog)
            {
                // Removing before re-adding keeps repeated calls from stacking handlers; the
                // handler is re-added only while the structure is still hidden.
                tileStructure.EventVisibilityFirstRevealed -= RefreshVisibility;
                visibilityPassed = tileStructure.Visibility != PCTerrainGridTileVisibilityController.Visibility.Invisible;

                if (!visibilityPassed)
                    tileStructure.EventVisibilityFirstRevealed += RefreshVisibility;
            }
            
            if (visibilityLock && visibilityPassed)
            {
                // The sonar handler is removed first and added back only while the perk is still
                // locked, so it fires once when the perk unlocks.
                TechTreeManager.GetState().Sonar.OnPerkUnlocked -= OnSonarUnlocked;
                if (TechTreeManager.GetState().Sonar.IsLocked())
                {
                    TechTreeManager.GetState().Sonar.OnPerkUnlocked += OnSonarUnlocked;
                    visibilityPassed = false;
                }
                else
                {
                    BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampAdded -= OnScavengerCampChanged;
                    BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampRemoved -= OnScavengerCampChanged;
                    // Euclidean distance between logistic tile indices. For a building at (10, 10)
                    // and a camp at (13, 14) the distance is 5, so with WarehouseRange 5 the
                    // building is shown.
                    bool showStructure = BuildingManager.GetState().CreatedStructures.ScavengersCamps.Any(sc =>
                            Vector2Int.Distance(buildingInstance.LogisticPoint.TilePosIndex,
                                sc.LogisticPoint.TilePosIndex) <= Defaults.Data.WarehouseRange);

                    // A shown building can only become hidden when a camp is removed, and a hidden
                    // one only when a camp is added, so just the matching event is watched.
                    if (showStructure)
                    {
                        BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampRemoved += OnScavengerCampChanged;
                    }
                    else
                    {
                        BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampAdded+= OnScavengerCampChanged;
                    }
                    
                    visibilityPassed = showStructure;
                }
            }
                

            foreach (var obj in Objects)
            {
                bool isActive = obj.VisualObject.activeSelf;

                obj.VisualObject.TrySetActive(visibilityPassed);
                
                // Only on the change from inactive to active does a prefab without a preferred
                // structure receive this one.
                if (visibilityPassed && isActive == false)
                {
                    var prefabProperties = obj.VisualObject.GetComponent<PCVisibleObjectPrefabProperties>();
                    if (prefabProperties && prefabProperties.PreferredStructure == null)
                    {
                        prefabProperties.SetPreferredStructure(tileStructure);
                    }
                }
            }
        }
        
        public Transform ProvideWorldPointForUI()
        {
            return transform;
        }

        #region Points of Interest
        /// <summary>
        /// Subscribes to every point-of-interest module's state change so the module info billboard
        /// follows it; the subscriptions are removed in UnbindPCBuildingInstance. Buildings without
        /// a derelict controller are skipped.
        /// </summary>
        private void CheckAndSetPointOfInterest(PCBuildingInstance buildingInstance)
        {
            if (!buildingInstance.DerelictModulesController)
                return;
          
            var pointOfInterestModules =
                buildingInstance.DerelictModulesController.DerelictModules.Where(m =>
                    m.PointOfInterestInstance != null).ToList();

            bool poiModulesReadyToBeFound = false;

            foreach (var module in pointOfInterestModules)
            {
                // Once a Suspicious module is found the flag stays true, but the loop keeps going
                // so every module gets the subscription.
                if (!poiModulesReadyToBeFound)
                    poiModulesReadyToBeFound = module.PointOfInterestInstance.CurrentState == PCPointOfInterestInstance.State.Suspicious;
                
                module.PointOfInterestInstance.EventNonSerializedChangedState += RefreshModuleInfoBillboard;
            }
            
            // The billboard is drawn now only if something is ready to be found; otherwise the
            // state-change events draw it later.
            if (poiModulesReadyToBeFound)
                RefreshModuleInfoBillboard();
        }
        #endregion
        
        /// <summary>
        /// Adds the prefab object for the given archetype and then refreshes everything that
        /// depends on it: visibility, prefab modificators, bridges and the needed-service
        /// billboard. A null archetype or a missing structure leaves the view unchanged.
        /// </summary>
        public void Refresh(IBuildableArchetype objectArchetype,Transform container)
        {
            if (objectArchetype == null)
                return;

            if (Structure == null)
                return;
            
            GameObject prefab = Structure.GetPrefab();
            Color primitiveColor = objectArchetype.GetPrimitiveColor();

            PCConstructionProductionCycleCommand constructionCommand = Structure.GetStructureContent() as PCConstructionProductionCycleCommand;

            if (constructionCommand != null)
            {
                // A road whose construction command is not running is drawn in the no-resource
                // road colour; BindConstructionProductionCycleCommand restores the archetype
                // colour when the cycle runs.
                if (Structure.GetBuildableArchetype() is PCLogisticRoad && constructionCommand.IsRunning() == false)
                {
                    primitiveColor = WorldViewController.NoResourceRoadColor;
                }
            }

            ObjectData objectData = null;
            if (prefab)
            {
                // Placement, footprint, colour and scale come from the structure and its
                // archetype; AutoRefresh passes a null container.
                objectData = AddObject(prefab,
                    Structure.VisualLocalPosition,
                    Structure.VisualLocalRotation,
                    Structure.VisualLocalScale,
                    container,
                    objectArchetype.GetWidth(),
                    objectArchetype.GetLength(),
                    primitiveColor,
                    Structure.ScaleBonus,
                    Structure.VisualScaleBonus,
                    objectArchetype.PrefabUseLegacyWorldScale()
                    );

                // Derelict module visuals live inside the prefab, so they are rebound right after
                // the object is added.
                RefreshDerelictModulesView();
            }
            else
            {
                Debug.LogError(this.name + " Asset haven't prefab! - " + Structure.GetBuildableArchetype().GetAssetID());
            }
            
            
            // Any pending progress refresh is dropped once the new object has its visual
            // transformation.
            if (objectData != null)
            {
                Structure.ApplyVisualTransformation(objectData.VisualObject.transform);
                DoRefreshVisualisationProgress = false;
            }
            
            RefreshVisibility();
            // Only marks the view; the neighbour-aware prefab variant is resolved later in
            // UpdateAllWaitingPrefabModificators.
            MarkToUpdatePrefabModificators();
            OnUpdateBridgeVisuals();
            RefreshNeededServiceBillboard();
        }
        
     


        /// <summary>
        /// For every object that has derelict visual controllers, clears their old bindings and
        /// shows the modules of the building. The building is the structure's content, or the
        /// building being taken down by a deconstruction command.
        /// </summary>
        private void RefreshDerelictModulesView()
        {
            foreach (var obj in Objects)
            {
                if (obj.WorldViewDerelictVisualControllers.IsNullOrEmpty())
                    continue;

                foreach (var viewDerelictVisualController in obj.WorldViewDerelictVisualControllers)
                {
                    viewDerelictVisualController.UnbindRelatedDerelictController();
                }
  
                PCBuildingInstance building = null;
                
                if ((building = Structure.GetStructureContent() as PCBuildingInstance) != null)
                {
                    //ok
                }else if (Structure.GetStructureContent() is PCDeconstructionCommand deconstructionCommand &&
                          deconstructionCommand.GetInstanceToDeconstruct() is PCBuildingInstance buildingInstance)
                {
                    building = buildingInstance;
                }

                // break leaves the whole loop, so later objects are not processed when no building
                // or derelict controller is found.
                if (building == null)
                    break;

                if (building.DerelictModulesController == null)
                    break;
                   
                foreach (var viewDerelictVisualController in obj.WorldViewDerelictVisualControllers)
                {
                    viewDerelictVisualController.ShowModules(building.DerelictModulesController);
                }


            }
        }

        /// <summary>
        /// Full rebuild of the view. Spaceships drop their prefab objects and constructing commands
        /// drop all objects before Refresh adds them again, and then billboards, name, scale,
        /// details panel and path lines are updated. The structure is checked again before each
        /// step.
        /// </summary>
        public override void AutoRefresh()
        {
            #region visualref
            if (Structure && !Structure.WasDisposed())
            {
                if (Structure && Structure.GetStructureType() == EStructureType.spaceship)
                {
                    // Only the objects made from this prefab are removed, so they are not added
                    // twice by the Refresh below.
                    RemoveAllObjects(Structure.GetPrefab());
                }
                
                if (Structure && Structure.IsConstructingCommand())
                {
                    RemoveAllObjects();
                }

                if (Structure && !Structure.WasDisposed())
                {
                    Refresh(Structure.GetBuildableArchetype(),null);
                    AutoRefreshLayer();
                }
            }
            #endregion
            MarkToRefreshBillboards();
            UpdateNameByContent();
            UpdateBillboardsScale();
            RefreshStructureDetailsView(true);
            
            PathLinesController.MarkToRefreshAllPaths();

            if (Structure && !Structure.WasDisposed())
            {
                // Only scavenging and warehouse buildings ask their ambient sound component to
                // initialize again.
                bool needReinitializeAmbient =
                    Structure.IsBuildingWithFunction(PCDataBuildingsModesTuple.EFunctionType.Scavenging) ||
                    Structure.IsBuildingWithFunction(PCDataBuildingsModesTuple.EFunctionType.Warehouse);
            
                var buildingAmbientSounds = GetComponentInChildren<PCBuildingAmbientSounds>();
                
                if (buildingAmbientSounds && needReinitializeAmbient)
                {
                    buildingAmbientSounds.ForceReInitialization();
                }
            }
        }

        /// <summary>
        /// Besides the base check, refreshes on the global all-structures flag, and on the
        /// buildings-and-roads flag only when the archetype is a PCBuilding or a PCLogisticRoad.
        /// </summary>
        protected override bool ShouldRefreshBillboards()
        {
            if (base.ShouldRefreshBillboards())
                return true;
            
            if (WorldViewController.DoRefreshAllStructuresBillboards)
                return true;
            
            if (WorldViewController.DoRefreshAllBuildingsAndRoadsBillboards)
            {
                var archetype = ExistStructureInstance ? Structure.GetBuildableArchetype() : null;
                if (archetype is PCBuilding || archetype is PCLogisticRoad)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Draws the root billboard above the structure. It is hidden outside the building priority
        /// and default views, without a live structure, for non-building archetypes and for deposit
        /// buildings without a resource production function. The workforce is taken from the
        /// building, or from a construction or deconstruction production command. In the priority
        /// view the priority icon wins; otherwise a construction or deconstruction icon comes
        /// before the emergency-shift label, which comes before the plain workforce label.
        /// </summary>
        public override void RefreshRootBillboard(bool defaultViewIsActive)
        {
            bool priorityViewIsActive = BuildingPriorityView.Value.IsActiveView();
            
            if (!priorityViewIsActive && !defaultViewIsActive)
            {
                HideRootBillboard();
                return;
            }

            PCStructureInstance structure = Structure;
            
            if (structure == null || structure.WasDisposed())
            {
                HideRootBillboard();
                return;
            }
            
            PCBuilding building = structure.GetBuildableArchetype() as PCBuilding;
            
            if (building == null)
            {
                HideRootBillboard();
                return;
            }

            #region PreVehiculize
            if (structure.IsResourceDepositBuilding())
            {
                var depositBuildingInstance = structure.ProvideBuildingInstance;
                if (!depositBuildingInstance || !depositBuildingInstance.GetFunctionInstanceByType<PCBuildingFunctionResourceProduction>())
                {
                    HideRootBillboard();
                    return;
                }
            }
            #endregion

            #region SetBillboards

            PCCitizenWorkforce workforce = null;
            int totalWorkSlots = 0;
            int currentWorkersInSlots = 0;
            bool isWorkStopped = false;

            IPCLogisticPriorityProvider logisticPriorityProvider;
            
            // Billboard scale: 0.4 by default, 0.75 for buildings and for construction or
            // deconstruction commands that run a production cycle.
            float scaler = 0.4f;
            
            bool isConstruction = false;
            bool isDemountable = false;
            bool hasIO = false;

            IReadOnlyList<PCCitizenWorkforce> workforces = null;

            //Building with Workforce Virtualisation
            if (structure.GetStructureContent() is PCBuildingInstance buildingInstance)
            {
                if (buildingInstance && buildingInstance.ActiveFunction)
                {
                    workforce = buildingInstance.GetPrimaryWorkforce();
                    if (workforce)
                        isWorkStopped = workforce.IsWorkStopped;

                    // A building with any workforce slots gets the list of all its workforces so
                    // their counts can be summed.
                    hasIO = buildingInstance.GetWorkforceSlots() > 0;

                    if (hasIO)
                    {
                        workforces = buildingInstance.GetWorkforces();
                    }
                }

                scaler = 0.75f;
            }
            //Construction Command
            else if (structure.GetStructureContent() is PCConstructionCommand constructionCommand)
            {
                isConstruction = true;

                if (constructionCommand is PCConstructionProductionCycleCommand productionCommand)
                {
                    // Outside the priority view a command reports its workforce only while
                    // running; in the priority view it is reported all the time.
                    if (priorityViewIsActive || constructionCommand.IsRunning())
                        workforce = productionCommand.GetPrimaryWorkforce();
                    
                    scaler = 0.75f;
                }
            }
            //Deconstruction Command
            else if (structure.GetStructureContent() is PCDeconstructionCommand deconstructionCommand)
            {
                isDemountable = true;

                if (deconstructionCommand is PCDeconstructionProductionCycleCommand productionDemountingCommand)
                {
                    if (priorityViewIsActive || deconstructionCommand.IsRunning())
                        workforce = productionDemountingCommand.GetPrimaryWorkforce();
                    
                    scaler = 0.75f;
                }
            }
            
            // True when a workforce exists and either has no workers assigned at all or at least
            // one citizen is in the workplace; the label uses it to tell waiting workers from
            // working ones.
            bool anyWorkersWorking = workforce && (workforce.GetTotalWorkforceCount() <= 0 || workforce.WorkingCitizens.Count(w => w.IsInWorkplace()) > 0);
            
           
            // Sums over all workforces, counting null entries as zero. Two workforces with 3 of 5
            // and 0 of 2 slots filled give 3 workers in 7 slots.
            void SumWorkforcesSlotsIfExist()
            {
                if (workforces != null) //already veryfied by HASIO
                {
                    currentWorkersInSlots = workforces.Sum(w => w ? w.GetTotalWorkforceCount() : 0);
                    totalWorkSlots =        workforces.Sum(w => w ? w.GetWorkforceSlots() : 0);
                }
            }

            // Builds the workforce label from the summed counts, adds the stopped icon when work
            // is stopped, and sets the flag for an empty workforce only when nobody works and work
            // was not stopped on purpose.
            void TrySetForWorkforces(string additionalPrefixLabel)
            {
                SumWorkforcesSlotsIfExist();
                
                Sprite statusSprite = isWorkStopped ? TerrainGridManager.BillboardIconsCollection.BuildingWorkforceStoppedIcon : null;
                string label = GetWorkforceLabel(currentWorkersInSlots, totalWorkSlots, isWorkStopped, additionalPrefixLabel, anyWorkersWorking);
                
                SetRootBillboard("",
                    statusSprite,
                    Color.black,
                    0,
                    false,
                    label,
                    currentWorkersInSlots <= 0 && !isWorkStopped,
                    isWorkStopped,
                    EBillboardBackgroundStyle.IconOutlineNoBg,
                    ERootBillboardFillerStyle.NoFiller);
            }
            
            #region Silhouette Settings 

            // The priority view always returns here, so none of the default-view branches below
            // run while it is active.
            if (priorityViewIsActive)
            {
                if (structure.IsBuildingWithPriority(false) && (logisticPriorityProvider = structure.GetStructureContent() as IPCLogisticPriorityProvider) != null)
                {
                    var logisticPriorityValue = logisticPriorityProvider.LogisticPriority.GetPriority();
                    // Priority value 2 shows neither an icon nor a workforce label; any other
                    // value uses the icon defined for it.
                    var sprite = logisticPriorityValue == 2
                        ? null
                        : Defaults.PriorityVisualDefinition.GetDefinition(logisticPriorityValue).GetIcon();
                    
                    var positiveColor = Defaults.CommonVisualDefinition.GetPositivityColor(workforce.GetProductivity() > 0);

                    SetRootBillboard("",
                        sprite,
                        positiveColor,
                        scaler,
                        false,
                        logisticPriorityValue == 2 ? null : GetWorkforceLabel(workforce),
                        false,
                        false,
                        EBillboardBackgroundStyle.IconOutlineNoBg,
                        ERootBillboardFillerStyle.HorizontalFiller);
                }
                else if (hasIO)
                {
                    TrySetForWorkforces("");
                }
                else
                {
                    HideAllBillboards();
                }

                return;
            }
            #endregion
            
            #region BuildingDeconstruction
            // A construction uses the build marker icon and a deconstruction the deconstruction
            // icon, both tinted with the building's primitive colour and drawn with a horizontal
            // filler.
            if (isConstruction || isDemountable)
            {
                Sprite addedSprite = isConstruction ? TerrainGridManager.BillboardIconsCollection.QuestMarkerBuildIcon : TerrainGridManager.DefaultDeconstructionIcon; 
                
                SetRootBillboard("",
                    addedSprite, 
                    building.GetPrimitiveColor(),
                    scaler, 
                    false,
                    hasIO ? GetWorkforceLabel(workforce) : "",
                    false,
                    false,
                    EBillboardBackgroundStyle.IconOutlineNoBg,
                    ERootBillboardFillerStyle.HorizontalFiller);
            }
            #endregion
            
            #region BuildingWithWorkforce
            else if (workforce != null && (workforce.IsEmergencyShiftActive || workforce.IsEmergencyShiftEnabled))
            {
                // A running or enabled emergency shift prefixes the workforce label with a
                // rich-text sprite tag.
                TrySetForWorkforces("<sprite name=\"IconEmergencyShift\" tint=1> ");
            }
            #endregion
            
           
            else if (hasIO)
            {
                TrySetForWorkforces("");
            }
            
            #region HideAll
            else
            {
                HideRootBillboard();
            }
            #endregion
            
            
            #endregion
        }

        /// <summary>
        /// Hiding the root billboard also drops the gathering flag, so a later visibility change
        /// does not bring back a billboard that was hidden.
        /// </summary>
        public override void HideRootBillboard()
        {
            base.HideRootBillboard();
            GatheringWorkforceActive = false;
        }

        public override void HideAllBillboards()
        {
            base.HideAllBillboards();
            GatheringWorkforceActive = false;
        }

        /// <summary>
        /// The child deposit view is moved to the same layer so it renders and filters together
        /// with the structure.
        /// </summary>
        public override void SetLayer(int layer)
        {
            base.SetLayer(layer);

            if (ViewDeposit != null)      
                ViewDeposit.SetLayer(layer);
        }

        /// <summary>
        /// Picks the render layer from the first matching rule: inactive or no structure gives 0;
        /// in the needs filter view, a building whose needs filter type matches the selected one
        /// and that may be shown gives 14; a deposit building gives 11; building, repair companion
        /// and spaceship types give 10; road and logistic hub container types give 12; anything
        /// else gives 0. A matching deposit building therefore gets 14, not 11.
        /// </summary>
        public override void RefreshLayer(bool active)
        {
            base.RefreshLayer(active);

            if (!active || !ExistStructureInstance || Structure.SafeIsUnityNull())
            {
                SetLayer(0);
                return;
            }

            if (NeedsFilterView.Value.IsActiveView() && WorldViewController.HeatmapController.SelectedNeedsType)
            {
                if (Structure.GetStructureContent() is PCBuildingInstance buildingInstance)
                {
                    if (WorldViewController.HeatmapController.SelectedNeedsType.FilterType == buildingInstance.Building.NeedsFilterType && PCBuildingManager.CanShowStructureInNeedsStatusFilter(Structure))
                    {
                        SetLayer(14);
                        return;
                    }
                }
            }


            if (Structure.IsResourceDepositBuilding())
            {
                SetLayer(11);
                return;
            }
            
            switch (Structure.GetStructureType())
            {
                case EStructureType.Building:
                case EStructureType.repairCompanion:
                case EStructureType.spaceship:
                    SetLayer(10);
                    return;

                case EStructureType.Road:
                case EStructureType.logisticHubContainer:
                    SetLayer(12);
                    return;

                default:
                    SetLayer(0);
                    return;
            }
        }

        /// <summary>
        /// Chooses the building state in order of precedence: active-range highlight, then any
        /// structure state (Warning), then a construction or deconstruction command, then Default.
        /// The controller combines it with the interaction state, the default colour and this
        /// view's instance id.
        /// </summary>
        public override void SetInteractionMeshColor(PCWorldViewController.EInteractionState interactionState)
        {
            PCWorldViewController.EBuildingState buildingState = PCWorldViewController.EBuildingState.Default;

            if (ExistStructureInstance && !Structure.WasDisposed())
            {
                
                if (HighlightedByRange.HasValue && HighlightedByRange.Value == PCBuildingRange.RangeType.ActiveRange)
                {
                    buildingState = PCWorldViewController.EBuildingState.HighlightedByRange;
                }
                else if (Structure.StatesManager.HasAnyState())
                {
                    buildingState = PCWorldViewController.EBuildingState.Warning;
                }
                else if (IsAnyConstructionOrDeconstructionCommand())
                {
                    buildingState = PCWorldViewController.EBuildingState.Construction;
                }
            }
            
            SetMeshColor(WorldViewController.GetNewColorForBuildingMesh(interactionState, buildingState,
                DefaultMeshColor, GetInstanceID()));
        }
        
        /// <summary>
        /// For the selected view with a selected transform, a new default colour is only stored;
        /// the mesh and the deposit keep their current colour.
        /// </summary>
        public override void SetMeshColor(Color newColor, bool asDefault = false)
        {
            if (asDefault && TerrainGridSelectionController.SelectedTransform && TerrainGridSelectionController.SelectedViewBase == this)
            {
                SetDefaultMeshColor(newColor);
                return;
            }
            
            base.SetMeshColor(newColor, asDefault);
            
            if (ViewDeposit)
            {
                ViewDeposit.SetMeshColor(newColor);
            }
        }


        public override void ResetMeshColor()
        {
            base.ResetMeshColor();
            
            if (ViewDeposit)
            {
                ViewDeposit.ResetMeshColor();
            }
        }

        #region PrefabModificator

        /// <summary>
        /// Shared by every structure view. A view is queued at most once, because its own
        /// MarkedToUpdatePrefabModificators flag is checked before adding.
        /// </summary>
        private static HashSet<PCWorldViewStructure> StructuresMarkedToUpdatePrefabModificators = new HashSet<PCWorldViewStructure>();

        [JsonIgnore]
        private bool IsDuringUpdatePrefabModificators;

        [JsonIgnore]
        private bool MarkedToUpdatePrefabModificators;

        /// <summary>
        /// Empties the shared queue; the views' own flags are not changed here.
        /// </summary>
        public static void ClearStructuresMarkedToUpdatePrefabModificators()
        {
            StructuresMarkedToUpdatePrefabModificators.Clear();
        }
        
        /// <summary>
        /// Defers the neighbour-dependent prefab update to the next
        /// UpdateAllWaitingPrefabModificators call, so several changes in one frame cost one
        /// update.
        /// </summary>
        private void MarkToUpdatePrefabModificators()
        {
            if (MarkedToUpdatePrefabModificators)
                return;

            MarkedToUpdatePrefabModificators = true;
            
            StructuresMarkedToUpdatePrefabModificators.Add(this);
        }

        /// <summary>
        /// Called from OnDestroy so a destroyed view is not left in the shared set.
        /// </summary>
        private void UnmarkUpdatePrefabModificators()
        {
            if (!MarkedToUpdatePrefabModificators)
                return;
            
            MarkedToUpdatePrefabModificators = false;
            StructuresMarkedToUpdatePrefabModificators.Remove(this);
        }
        
        /// <summary>
        /// Works on a snapshot array. Destroyed views fail the Unity object check and views that
        /// were unmarked in the meantime fail the flag check, so both are skipped.
        /// </summary>
        public static void UpdateAllWaitingPrefabModificators()
        {
            var views = StructuresMarkedToUpdatePrefabModificators.ToArray();

            // The set is emptied in one step before the pass, so views marked again during the
            // pass stay queued for the next one.
            StructuresMarkedToUpdatePrefabModificators.Clear();

            foreach (var view in views)
            {
                if (view && view.MarkedToUpdatePrefabModificators)
                    view.UpdatePrefabModificators();
            }
        }
        
        /// <summary>
        /// The flag is cleared before the loop, so a view marked again by its own update goes back
        /// into the shared set and is handled in the next pass.
        /// </summary>
        private void UpdatePrefabModificators()
        {
            if (IsDuringUpdatePrefabModificators)
                return;
            
            MarkedToUpdatePrefabModificators = false;
            IsDuringUpdatePrefabModificators = true;
            
            foreach (var objectData in Objects)
            {
                if (objectData != null)
                    TryUpdatePrefabModificatorInObjectData(objectData);
            }
            
            IsDuringUpdatePrefabModificators = false;
        }


        /// <summary>
        /// Each object's bridge controller is asked to redraw itself; objects without one are
        /// skipped.
        /// </summary>
        private void OnUpdateBridgeVisuals()
        {
            foreach (var objectData in Objects)
            {
                objectData?.BridgeVisualController?.UpdateVisualization();
            }
        }
        
        /// <summary>
        /// Picks the variant and rotation of a road or platform prefab from its four neighbours.
        /// Each object is updated at most once per frame, except in the frame it was created:
        /// created in frame 100 and updated in frame 100, it may update again in frame 100, but
        /// after an update in frame 101 a second call in frame 101 returns false.
        /// </summary>
        private bool TryUpdatePrefabModificatorInObjectData(ObjectData objectData, bool ignoreCenter = true, bool ignoreDiagonal = true)
        {
            if (objectData == null)
                return false;
            
            if (objectData.PrefabModificator == null)
                return false;
            
            if (objectData.LastPrefabModificatorUpdatedAtFrame >= Time.frameCount && objectData.LastPrefabModificatorUpdatedAtFrame != objectData.CreatedAtFrame)
            {
                return false;
            }
            
            objectData.LastPrefabModificatorUpdatedAtFrame = Time.frameCount;
            
            //should only present on pcLogisticRoad
            IReadOnlyList<PCTerrainGridSelectionController.ObjectToBuildData> objectToBuildList = null;
            
            if (TerrainGridSelectionController.IsDuringBuilding() && TerrainGridSelectionController.GetChosenArchetypeToBuild() is PCLogisticRoad)
                objectToBuildList = TerrainGridSelectionController.GetObjectToBuildList;

            int unitsPerTile = TerrainGridManager.UnitsPerTile;
            
            Vector3 position = CenterPosition;
            
            int sizeSingleAxis = objectData.Length;
            // Distance from the centre to a neighbour's centre in tiles. Length 1 gives 1 and
            // length 3 gives 2, so with UnitsPerTile 4 a 3-long piece samples its neighbour 8
            // units away.
            var offset = 0.5f * (sizeSingleAxis + 1);  //move pivot to middle of buildable obejct
            bool isPlatform = objectData.PrefabModificator.IsPlatformPrefab;
            var terrainDefinition = Structure.GetBuildableArchetype().GetFirstTilesGroup();
            
            // The callback classifies the neighbour in direction (x, y). For platform prefabs: an
            // existing platform gives PlatformV1 at the platform's position, marked as unbuilt if
            // it is not fully built; a platform tile marked in the building phase gives PlatformV1
            // at its preview object; ground under the tile gives Ground; an empty tile of a
            // matching ground type near a ground edge gives EmptyTileUsableForPlatform; anything
            // else gives NoPlatform. The neighbour exists unless it is water without a built
            // platform.
            bool result = objectData.PrefabModificator.TryUpdatePrefabModificator(TerrainGridController, position, out var rotationIndex,true,
                (x, y, nieghborData) =>
                {
                    Vector3 workingPosition = position + new Vector3(x, 0, y) * offset * unitsPerTile;
                    
                    PCTerrainGridTile nieghborTile = TerrainGridController.GetTileAtPos(workingPosition);

                    NeighborVariantInfo variantInfo = new NeighborVariantInfo(false, ENeighborVariantType.NoPlatform, nieghborData.Tile);
                    
                    if (nieghborTile != null)
                    {
                        nieghborData.Tile = nieghborTile;
                        nieghborData.Position = nieghborTile.CenterPosition;
                        
                        if (isPlatform)
                        {
                            
                            bool tileIsUnderWater = nieghborTile.DefinitionAsset.IsWater();
                            bool isStructurePlatformPlatform = false;
                            
                            if (nieghborTile.IsPlatformTile())
                            {
                                if (!nieghborTile.IsPlatformTile(false, true))
                                {
                                    nieghborData.IsUnbuilded = true;
                                }
                                
                                isStructurePlatformPlatform = true;
                                variantInfo.Type = ENeighborVariantType.PlatformV1;
                                nieghborTile.TryGetPlatformStructure(out var platformStructure);
                                
                                nieghborData.StructureInstance = platformStructure;
                                nieghborData.Position = platformStructure.VisualPosition;
                            }
                            else
                            {
                                if (nieghborTile.IsPlatformTile(true, true) &&
                                    nieghborTile.ObjectFromTileMarkedInBuildingPhase is
                                        PCTerrainGridSelectionController.ObjectToBuildData dataWrapper)
                                {
                                    variantInfo.Type = ENeighborVariantType.PlatformV1;
                                    nieghborData.Exist = true;
                                    nieghborData.UnityGameObject = dataWrapper.ObjectTransform.gameObject;
                                    nieghborData.Position = dataWrapper.ObjectTransform.position;
                                }
                                else
                                {
                                    if (nieghborTile.IsGroundUnder())
                                    {
                                        variantInfo.Type = ENeighborVariantType.Ground;
                                    }
                                    else if (terrainDefinition.ContainsTileDefinition(nieghborTile.GroundDefinitionAsset) && nieghborTile.IsEnoughCloseToGroundEdgeForPlatform())
                                    {
                                        variantInfo.Type = ENeighborVariantType.EmptyTileUsableForPlatform;
                                    }
                                    else
                                    {
                                        variantInfo.Type = ENeighborVariantType.NoPlatform;
                                    }
                                }
                                    
                            }
                            
                            
                            if (!tileIsUnderWater || isStructurePlatformPlatform)
                            {
                                variantInfo.Exist = true;
                                return variantInfo;
                            }
                        }
                        
                        
                        // If no platform rule settled the neighbour, an active, buildable and not
                        // ignored preview object on that tile counts as an existing neighbour at
                        // the preview's position.
                        if (objectToBuildList != null && objectToBuildList.Count > 0)
                        {
                            foreach (var objectWrapper in objectToBuildList)
                            {
                                if (objectWrapper == null || objectWrapper.ShouldBeIgnored || objectWrapper.CanBuild == false)
                                    continue;

                                if (objectWrapper.ObjectTransform.gameObject.activeSelf == false)
                                    continue;

                                if (TerrainGridController.GetTileAtPos(objectWrapper.ObjectTransform.position) ==
                                    nieghborTile)
                                {
                                    nieghborData.Position = objectWrapper.ObjectTransform.position;
                                    variantInfo.Exist = true;
                                    return variantInfo;
                                }

                            }
                        }
                    }
                    
                    return variantInfo;
                },(Action)null , (int newRotationIndex) =>
                {
                    // The rotation is changed only when it differs from the current one, and then
                    // the bridge controller is marked to redraw with the new orientation.
                    if (RotationIndex != newRotationIndex)
                    {
                        UpdateRotationIndex(newRotationIndex);
                        objectData.BridgeVisualController?.MarkToUpdate();
                    }
                }, true,true, sizeSingleAxis);

            return result;
        }

        #endregion

        #region Utils
        
        public override bool ExistContent()
        {
          return Structure != null && !Structure.WasDisposed();
        }

        /// <summary>
        /// Names the GameObject "&lt;view name&gt; &lt;main reference&gt; [x, y]" from the tile's
        /// structure data. An empty view name becomes "Unknown", so an unnamed structure at tile
        /// 12, 7 without a reference is named "Unknown [12, 7]". Without a tile the name is "No
        /// Tile!" with the world x and z.
        /// </summary>
        public override void UpdateNameByContent()
        {
            if (TerrainGridTile != null)
            {
                var tileStructureData = GetTileStructureData();
                
                string viewName = tileStructureData.GetTargetViewName();

                if (viewName.Length <= 0)
                    viewName = "Unknown";
                object contentArchetype = tileStructureData.GetMainStructureReference();

                if (contentArchetype != null)
                    viewName += " " + contentArchetype;
                
                gameObject.name = $"{viewName} [{TerrainGridTile.GlobalIndex_X}, {TerrainGridTile.GlobalIndex_Y}]";
            }
            else
            {
                gameObject.name = $"No Tile! [{CenterPosition.x}, {CenterPosition.z}]";
            }
        }
        
        /// <summary>
        /// False for archetypes that are not buildings and, when withWorkforce is set, for
        /// buildings whose active function has no workforces. A structure with a deposit answers
        /// with its archetype's IsConstructable. Otherwise everything counts except a building
        /// whose active function is a citizen shack; a building archetype without an instance
        /// counts too.
        /// </summary>
        public bool IsBuildingTypeConstruction(bool withWorkforce)
        {
            PCBuilding buildabledBuilding = Structure.GetBuildableArchetype() as PCBuilding;

            if (buildabledBuilding == null)
                return false;

            PCBuildingInstance buildingInstance = Structure.GetStructureContent() as PCBuildingInstance;

            if (withWorkforce)
            {
                if (!buildingInstance || (!(buildingInstance.ActiveFunction is PCBuildingFunctionWithWorkforces)))
                    return false;
            }
            
            if (Structure.GetResourceDepositInstance())
                return buildabledBuilding.IsConstructable();
           
            return !(buildingInstance
                ? buildingInstance.ActiveFunction is PCBuildingFunctionCitizenShack
                : false);
        }


        /// <summary>
        /// Shown only when the structure exists, its centre tile is in an available region and it
        /// is a building with a priority.
        /// </summary>
        public bool IsBuildingShownInPriorityView()
        {
            if (Structure == null)
                return false;

            if (!Structure.CenterTile.IsOnAvailableRegion(true, true))
                return false;
            
            if (!Structure.IsBuildingWithPriority(true))
                return false;

            return true;
        }

        /// <summary>
        /// Applies the building priority content scale only while that view is active and only when
        /// the billboards do not already have it.
        /// </summary>
        public void UpdateBillboardsScale()
        {
            if (BuildingPriorityView.Value.IsActiveView() && !Billboards.HasProperScale(BillboardDefaults.BuildingPriorityContentScale))
                Billboards.SetScale(BillboardDefaults.BuildingScale, BillboardDefaults.BuildingPriorityContentScale);
        }
        #endregion

        #region Effects
        /// <summary>
        /// Road construction and other construction use different effect objects, tinted with the
        /// structure's primitive colour, or black without a structure.
        /// </summary>
        public void AddBuildingEffect(bool logisticRoadType)
        {
            if (TerrainGridController)
            {
                AddEffect(logisticRoadType ? TerrainGridManager.BuildingRoadEffectObject : TerrainGridManager.BuildingStructureEffectObject , Vector3.zero, Structure ? Structure.GetPrimitiveColor() : Color.black, true, true, false, false);
            }
        }

        public void AddDemountingEffect()
        {
            if (TerrainGridController)
            {
                AddEffect(TerrainGridManager.DemountingEffectObject , Vector3.zero, Color.black, false, true, false, false);
            }
        }

        public void AddProducingResourcesEffect()
        {
            if (TerrainGridController)
            {
                AddEffect(TerrainGridManager.GatheringResourcesEffectObject, Vector3.zero, Structure ? Structure.GetPrimitiveColor() : Color.black, true, true, false, false);
            }
        }

        /// <summary>
        /// Spawns the special effect of every active WorldViewBuilding that has one, at its pivot's
        /// local position or at zero; returns whether at least one was spawned.
        /// </summary>
        public bool AddSpecialEffect()
        {
            bool spawned = false;
            
            foreach (var objData in Objects)
            {
                foreach (var viewBuilding in objData.WorldViewBuildings)
                {
                    if (viewBuilding && viewBuilding.SpecialFX && viewBuilding.gameObject.activeInHierarchy)
                    {
                        AddEffect(viewBuilding.SpecialFX, viewBuilding.SpecialFXPivot != null ? viewBuilding.SpecialFXPivot.localPosition : Vector3.zero, Color.black, false, false, false, false);
                        spawned = true;
                    }
                }
            }
            
            return spawned;
        }
        #endregion
        
        #region Destroy ViewObject

        /// <summary>
        /// Cancels the construction command or disposes the built structure when the structure
        /// allows it right now. The GameObject is destroyed, and true returned, only when the view
        /// was not already destroyed and the structure is gone or disposed; a cancel request that
        /// does not dispose at once returns false.
        /// </summary>
        public override bool TryDestroyViewObject()
        {
            if (Destroyed)
                Debug.LogError("DestroyViewObject: Was already Destroyed! - We shouldn't be here!");

            if (Structure && !Structure.WasDisposed() && Structure.CanDemountOrCancelConstructingNow())
            {
                if (Structure.IsConstructingCommand())
                {
                    Structure.GetConstructingCommand().RequestCancel();
                }
                else if (Structure.IsBuiltStructure())
                {
                    Structure.Dispose();
                }
            }
            
            if (gameObject)
            {
                if (Destroyed == false)
                {
                    if (Structure == null || Structure.WasDisposed())
                    {
                        Object.Destroy(gameObject);
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// A disposed structure loses all its prefab objects first. When the tile no longer holds
        /// anything, all objects are removed and the result comes from TryDestroyViewObject;
        /// otherwise the GameObject is destroyed directly and false is returned.
        /// </summary>
        public override bool TryDestroyObject()
        {
            if (gameObject)
            {
                if (Structure && Structure.WasDisposed())
                {
                    RemoveAllObjects(Structure.GetAllAvailablePrefabs());
                }

                if (TerrainGridTile != null && GetTileStructureData().IsSomething(true) == false)
                {
                    RemoveAllObjects();
                    return TryDestroyViewObject();
                }

                Object.Destroy(gameObject);
            }
            
            return false;
        }
        #endregion

        #region Visual

        public bool IsAnyConstructionOrDeconstructionCommand()
        {
            return (Structure && Structure.IsAnyConstructionOrDeconstructionCommand());
        }

        /// <summary>
        /// A view counts as derelict whenever a derelict modules controller was taken from its
        /// building in Initialize.
        /// </summary>
        public bool IsDerelict => _DerelictController != null;

        public bool IsScavengedDerelict => _DerelictController && DerelictController.IsStateReachedByAllModules(PCBuildingDerelictModule.State.Scavenged);

        public bool IsDerelictDuringScavenging => _DerelictController && DerelictController.IsAnyModuleDuringScavenging();
        
        
        /// <summary>
        /// -1 means no progress was applied yet, so the first real value always differs from it.
        /// </summary>
        [JsonIgnore]
        private float CurrentVisualProgress = -1;
        [JsonIgnore]
        private float TargetVisualProgress = -1;

        /// <summary>
        /// Progress events only mark the values; UpdateStructureVisualisations applies them in the
        /// next late update, and the billboard and details panel are marked as well.
        /// </summary>
        private void OnConstructionProgressUpdated(float progress = 0)
        {
            MarkToRefreshVisualisationProgress(progress);
            MarkToRefreshDependencyViews();
        }

        /// <summary>
        /// Same as construction but marked as reverted, so the meshes show the building being taken
        /// down.
        /// </summary>
        private void OnDeconstructionProgressUpdated(float progress = 0)
        {
            MarkToRefreshVisualisationProgress(progress, true);
            MarkToRefreshDependencyViews();
        }
        
        private void UpdateStructureVisualisations()
        {
            if (DoRefreshVisualisationProgress)
            {
                RefreshBuildingVisualisationProgress();
                DoRefreshVisualisationProgress = false;
            }
        }
        
        private void MarkToRefreshVisualisationProgress(float progress, bool reverted = false)
        {
            DoRefreshVisualisationProgress = true;
            TargetVisualProgress = progress;
            TargetProgresReversion = reverted;
        }

        /// <summary>
        /// Redraws only when the target differs from the shown value by more than float.Epsilon or
        /// the direction has changed; a repeated 0.5 in the same direction does nothing.
        /// </summary>
        private void RefreshBuildingVisualisationProgress()
        {
            if (Mathf.Abs(CurrentVisualProgress - TargetVisualProgress) > float.Epsilon || CurrentProgresReversion != TargetProgresReversion)
            {
                UpdateBuildingVisualisationProgress(TargetVisualProgress, TargetProgresReversion);
            }
        }
        
        [JsonIgnore]
        private bool DoRefreshVisualisationProgress = false;
        
        [JsonIgnore]
        private bool CurrentProgresReversion = false;
        [JsonIgnore]
        private bool TargetProgresReversion = false;

        /// <summary>
        /// Writes current and target together, so the next RefreshBuildingVisualisationProgress
        /// sees no difference. Every WorldViewBuilding gets the value, through SetRevertedProgress
        /// when reverted.
        /// </summary>
        private void UpdateBuildingVisualisationProgress(float progress, bool reverted = false)
        {
            CurrentVisualProgress = TargetVisualProgress = progress;
            CurrentProgresReversion = TargetProgresReversion = reverted;
            //Meshes only
            foreach (var ObjData in Objects)
            {
                foreach (var visual in ObjData.WorldViewBuildings)
                {
                    if (visual)
                    {
                        if (reverted)
                        {
                            visual.SetRevertedProgress(progress, Structure.IsThisBuildingOverrideCommand);
                        }
                        else 
                        {
                            visual.SetProgress(progress, Structure.IsThisBuildingOverrideCommand);
                        }
                    }
                }
            }
            DoRefreshVisualisationProgress = false;
        }
        
        
        private void MarkToRefreshDependencyViews()
        {
            MarkToRefreshRootBillboard();
            MarkToRefreshDetailsViewPanel();
        }

        /// <summary>
        /// Unlike MarkToRefreshDependencyViews, this redraws the root billboard and the details
        /// panel at once.
        /// </summary>
        private void ForceRefreshDependencyViews()
        {
            RefreshRootBillboard(DefaultView.Value.IsActiveView());
            RefreshStructureDetailsView(false);
        }

        /// <summary>
        /// A deconstruction starts its meshes at the cycle's current progress in reverted mode
        /// before the full AutoRefresh.
        /// </summary>
        public void OnRunCommand()
        {
            if (Structure && ProductionCycle && Structure.IsDeconstructionCommand())
            {
                OnDeconstructionProgressUpdated(ProductionCycle.GetProgress());
            }
            
            AutoRefresh();
        }

        /// <summary>
        /// Prefab objects are removed only when the cancelled construction needs no deconstruction
        /// afterwards; otherwise they stay in place. Effects are removed in either case.
        /// </summary>
        public void OnConstructionCanceled(PCConstructionCommand buildCommand)
        {
            if (!buildCommand.NeedDeconstructionAfterCancel)
            {
                RemoveAllObjects(buildCommand.GetAllAvailablePrefabs());
            }

            RemoveAllEffects(false);
            MarkToRefreshBillboards();
            RefreshStructureDetailsView(true);
        }

        /// <summary>
        /// Moves the view from the construction cycle to the finished building's production cycle
        /// and then rebuilds it. A null command only logs an error before the rebuild.
        /// </summary>
        public void OnConstructionFinished(PCConstructionCommand buildCommand)
        {
            if (buildCommand != null)
            {
                UnbindProductionCycle();
                BindProductionCycleFromBuildCommand(buildCommand);
            }
            else
            {
                Debug.LogError("OnBuildingFinished: No buildCommand! - We shouldn't be here!");
            }
            RefreshAfterBuildingFinished();
        }

        public void RefreshAfterBuildingFinished()
        {
            RemoveAllEffects(false);
            AutoRefresh();
        }

        /// <summary>
        /// Removes the objects made from the structure's prefab and its effects once the
        /// deconstruction command finishes.
        /// </summary>
        public void OnDeconstructionCommandFinished(PCDeconstructionCommand deconstructionCommand)
        {
            RemoveAllObjects(Structure.GetPrefab());
            RemoveAllEffects(true);
        }
        
        private void OnDeconstructionProductsCollectedToHeap(PCDeconstructionCommand deconstructionCommand)
        {
            RefreshStructureDetailsView(false);
        }

        /// <summary>
        /// Bound to the cycle-run event of a road construction that was not running; restores the
        /// archetype colour in place of the no-resource colour.
        /// </summary>
        private void SetColorToDefault(PCProductionCycle productionCycle)
        {
            SetColorToObject(Structure.GetPrefab(), Structure.GetBuildableArchetype().GetPrimitiveColor());
        }

        /// <summary>
        /// Null clears the highlight; the mesh colour is reset only when the cleared highlight was
        /// the active range. Setting the type already held returns at once. Active range uses the
        /// given interaction state and any other type the default state.
        /// </summary>
        public void SetHighlightByRange(PCBuildingRange.RangeType? rangeType, PCWorldViewController.EInteractionState interactionState = PCWorldViewController.EInteractionState.Selected)
        {
            var prevWasSet = HighlightedByRange.HasValue;
            if (rangeType == null)
            {
                if (prevWasSet)
                {
                    // Only the active range recolours the mesh, so clearing any other range type
                    // leaves the mesh colour untouched.
                    var wasService = HighlightedByRange.Value == PCBuildingRange.RangeType.ActiveRange;
                    HighlightedByRange = null;
                    if (wasService)
                        SetInteractionMeshColor(PCWorldViewController.EInteractionState.Default);
                }
            }
            else
            {
                if (prevWasSet && rangeType == HighlightedByRange)
                    return;

                HighlightedByRange = rangeType;
                
                if (rangeType == PCBuildingRange.RangeType.ActiveRange)
                {
                    SetInteractionMeshColor(interactionState);
                }
                else
                {
                    SetInteractionMeshColor(PCWorldViewController.EInteractionState.Default);
                }
            }
        }

        /// <summary>
        /// Called with a brightness factor delta while highlights animate. A change to a new range
        /// type, including a switch between types, raises the enable event once. Clearing it sets
        /// opaque black emission once and raises the disable event.
        /// </summary>
        public void OnUpdateHighlightByRange(float delta)
        {
            if (HighlightedByRange.HasValue)
            {
                if (HighlightedByRange != PrevHighlightedByRange)
                    OnHighlightEnabledEvent?.Invoke(HighlightedByRange.Value);
                PrevHighlightedByRange = HighlightedByRange;
                
                Color color = Color.black;
                switch (HighlightedByRange.Value)
                {
                    // With HighlightActiveRangeColor set to (0, 0, 0.7) and delta 0.5, the
                    // emission becomes (0, 0, 0.35).
                    case PCBuildingRange.RangeType.ActiveRange:
                        // delta scales the highlight brightness. For delta 0.5, the full range colour
                        // 0.2 grey becomes 0.1. Alpha is then forced to 1 so the scaling never
                        // makes it transparent.
                        color = delta * HighlightActiveRangeColor;
                        break;
                    case PCBuildingRange.RangeType.FullRange:
                    default:
                        color = delta * HighlightFullRangeColor;
                        break;
                }

                color.a = 1;
                SetStructureHighlightColor(color);
            }
            else if (PrevHighlightedByRange != null)
            {
                PrevHighlightedByRange = null;
                // HighlightedByRange is null here, so SetStructureHighlightColor turns the
                // emission off.
                SetStructureHighlightColor(new Color(0, 0, 0, 1));
                OnHighlightDisabledEvent?.Invoke();
            }
        }

        private void SetStructureHighlightColor(Color color)
        {
            // Emission is active only while a range highlight is set.
            UpdateRenderersEmission(HighlightedByRange.HasValue, color);
        }
        
        /// <summary>
        /// A cancelled deconstruction shows the remaining part as forward progress: 30 % taken down
        /// is drawn as 0.7 built.
        /// </summary>
        public void OnDeconstructionCanceled(IPCConstructionRequestsProvider provider)
        {
            if (ProductionCycle)
            {
                UpdateBuildingVisualisationProgress(1f-ProductionCycle.GetProgress());
            }
            
            RemoveAllEffects(false);
            MarkToRefreshBillboards();
        }

        public void OnDemountingDisposed(IDisposableInstance instance)
        {
            TryDestroyObject();
            AutoRefresh();
        }

        /// <summary>
        /// After the base handling, a view that is not yet destroyed drops its effects, unbinds its
        /// production cycle and tries to destroy itself. Road structures with a centre tile are
        /// also passed to OnRoadDisposed.
        /// </summary>
        public override void OnWorldObjectDisposed(PCWorldObject instance)
        {
            base.OnWorldObjectDisposed(instance);

            if (Destroyed)
                return;
            
            PCStructureInstance structureInstance = (PCStructureInstance) instance;
           
            RemoveAllEffects(true);

            if (structureInstance && structureInstance.CenterTile != null &&
                structureInstance.IsOrWillBeRoad() && structureInstance.StructureType == EStructureType.Road)
            {
                OnRoadDisposed((PCLogisticRoadInstance)structureInstance.GetStructureContent());
            }                
       
            UnbindProductionCycle();
            TryDestroyObject();
        }

        public void OnResourceDepositDisposed(PCResourceDepositInstance instance)
        {
            MarkToRefreshBillboards();
        }

        private void OnRoadDisposed(PCLogisticRoadInstance instance)
        {
        }
        #endregion

        #region ProductionCycle
        /// <summary>
        /// Chooses the effect from the type of the production client, first match wins:
        /// deconstruction, construction (road or other), a buildable instance (road or other),
        /// resource production, and module production, which spawns the building's special effects.
        /// </summary>
        public override void OnProductionCycleResumed(PCProductionCycle productionCycle)
        {
            base.OnProductionCycleResumed(productionCycle);
            if (productionCycle != null && productionCycle.GetProductionClient != null)
            {
                if (productionCycle.GetProductionClient is IDeconstructionCommand)
                {
                    AddDemountingEffect();
                }

                else if (productionCycle.GetProductionClient is IConstructingCommand constructingCommand)
                {
                    if (constructingCommand is PCConstructionCommand operation && operation.GetBuildableArchetype() is PC.Logistics.PCLogisticRoad)
                        AddBuildingEffect(true);
                    else
                        AddBuildingEffect(false);
                }
                else if (productionCycle.GetProductionClient is IBuildableInstance instance)
                {
                    if (instance is PCLogisticRoadInstance)
                        AddBuildingEffect(true);
                    else
                        AddBuildingEffect(false);
                }
                else if (productionCycle.GetProductionClient is PCBuildingFunctionResourceProduction)
                {
                    AddProducingResourcesEffect();
                }
                else if (productionCycle.GetProductionClient is PCBuildingFunctionModuleProductionSubmodule)
                {
                    AddSpecialEffect();
                }
            }
        }

        public override void OnProductionCycleBreaked(PCProductionCycle productionCycle)
        {
            base.OnProductionCycleBreaked(productionCycle);
        }


        /// <summary>
        /// In the default view, finishing a production cycle shows a blue feedback billboard with
        /// the gathering icon.
        /// </summary>
        public override void OnProductionCycleFinished()
        {
            base.OnProductionCycleFinished();
            if (DefaultView.Value.IsActiveView())
            {
                Billboards.AddOrRefreshBillboard(EBillboardType.Feedback, "", TerrainGridManager.ResourceGatheringWorkforceIcon, Color.blue, 1, false);
            }
        }
        #endregion

        /// <summary>
        /// In the default view, a death adds a short feedback billboard and a blinking information
        /// billboard, both using the Dead state's icon.
        /// </summary>
        public void OnCitizenDeath(PCCitizen citizen)
        {
            if (DefaultView.Value.IsActiveView())
            {
                WorldViewController.StatesDataManager.TryGetStateData(PCStructureStateData.StructureState.Dead, out var stateData);
                if (stateData.Icon)
                {
                    Billboards.AddOrRefreshBillboard(EBillboardType.Feedback, "", stateData.Icon, stateData.IconColor, 1, false, stateData.IsWarning);
                    var billboard = Billboards.AddOrRefreshBillboard(EBillboardType.Information, "", stateData.Icon, Color.white, 1, true, true, false, null, "", false, EBillboardBackgroundStyle.DefaultBgEnabled, ERootBillboardFillerStyle.NoFiller, PCBillboards.NeedIconBackgroundColor);
                    billboard.SetBlinkingIcon(stateData.Icon);
                }
            }
        }

        #region Events
        /// <summary>
        /// Checked at bind and unbind time; derelict structures and structures under a command get
        /// no usage-slot ambient.
        /// </summary>
        private bool CanHaveUsageSlotsAmbient => !IsDerelict && !IsAnyConstructionOrDeconstructionCommand();

        /// <summary>
        /// Ambient events raised through the small Invoke wrappers below.
        /// </summary>
        public event Action<PCProductionCycle> EventConstructionAmbientPlay;
        public event Action<bool> EventScavengeAmbientPlay;
        public event Action<bool> EventBaseAmbientPlay;
        public event Action EventAmbientBreak;
        public event Action<bool> EventEmergencyShiftStateChanged;
        public event Action EventConstructionAmbientFinished;
        
        
        /// <summary>
        /// These wrappers match the signatures of the events they are bound to and drop the
        /// arguments.
        /// </summary>
        private void InvokeConstructionAmbientPlay(PCProductionCycle cycle)
        {
            EventConstructionAmbientPlay?.Invoke(cycle);
        }

        private void InvokeBaseAmbientPlay()
        {
            EventBaseAmbientPlay?.Invoke(false);
        }

        private void InvokeAmbientBreak(PCProductionCycle cycle)
        {
            EventAmbientBreak?.Invoke();
        }

        private void InvokeScavengeAmbientPlay(bool inProgress)
        {
            EventScavengeAmbientPlay?.Invoke(inProgress);
        }

        private void InvokeConstructionAmbientFinished(IPCConstructionRequestsProvider a)
        {
            EventConstructionAmbientFinished?.Invoke();
        }

        /// <summary>
        /// Fires only when the first active user arrives, that is when the count has just become 1.
        /// </summary>
        private void OnUserAdded(PCStructureContentUsageSlots usageSlots, PCCitizen a)
        {
            if (usageSlots.ActiveUsers.Count == 1)
            {
                InvokeBaseAmbientPlay();
            }
        }

        /// <summary>
        /// Fires only when the last user leaves.
        /// </summary>
        private void OnUserRemoved(PCStructureContentUsageSlots usageSlots, PCCitizen a)
        {
            if (usageSlots.ActiveUsers.Count == 0)
            {
                EventAmbientBreak?.Invoke();
            }
        }
        #endregion
        
        #region DetailsViewPanel

        
        /// <summary>
        /// Reports the primary workforce's emergency-shift setting and redraws the billboards;
        /// buildings without a primary workforce are skipped.
        /// </summary>
        private void OnEmergencyShiftChanged()
        {
            PCBuildingInstance buildingInstance = _StructureInstance.BuildingInstance;
            if (buildingInstance && buildingInstance.GetPrimaryWorkforce())
            {
                EventEmergencyShiftStateChanged?.Invoke(buildingInstance.GetPrimaryWorkforce().IsEmergencyShiftEnabled);
                RefreshBillboards();
            }
        }

        public override void RefreshDetailsViewPanel()
        {
            RefreshStructureDetailsView();
        }

        private void RefreshStructureDetailsView(bool forceRefresh = false)
        {
            TerrainGridSelectionController.RefreshStructureDetailsView(this, forceRefresh);
        }
        #endregion

        #region Binds

        /// <summary>
        /// Connects the structure instance's events to this view and sets the instance's
        /// back-reference to it. Each subscription is removed before it is added, so binding the
        /// same instance twice does not double the handlers; the states manager and the priority
        /// are subscribed only when present.
        /// </summary>
        public void BindToStructureInstance(PCStructureInstance structureInstance)
        {
            structureInstance.WorldViewStructureHelperObject = this;
            
            structureInstance.WorldObjectDisposedListeners -= OnWorldObjectDisposed;
            structureInstance.WorldObjectDisposedListeners += OnWorldObjectDisposed;
            
            structureInstance.EventNonSerializedVisibilityChanged -= OnStructureNonSerializedVisibilityChanged;
            structureInstance.EventNonSerializedVisibilityChanged += OnStructureNonSerializedVisibilityChanged;

            if (structureInstance.StatesManager != null)
            {
                structureInstance.StatesManager.NonSerializedStateAddedVisualRefreshEvent -= OnStructureStateAdded;
                structureInstance.StatesManager.NonSerializedStateAddedVisualRefreshEvent += OnStructureStateAdded;
                structureInstance.StatesManager.NonSerializedStateRemovedVisualRefreshEvent -= OnStructureStateRemoved;
                structureInstance.StatesManager.NonSerializedStateRemovedVisualRefreshEvent += OnStructureStateRemoved;
            }
            
            structureInstance.EventNonSerializedCitizenDead -= OnCitizenDeath;
            structureInstance.EventNonSerializedCitizenDead += OnCitizenDeath;

            if (structureInstance.GetStructureContent() is IPCLogisticPriorityProvider logisticPriorityProvider && logisticPriorityProvider.LogisticPriority != null)
            {
                logisticPriorityProvider.LogisticPriority.EventPriorityChanged -= this.OnPriorityChangedEvent;
                logisticPriorityProvider.LogisticPriority.EventPriorityChanged += this.OnPriorityChangedEvent;
            }

            structureInstance.EventNonSerializedUpdatePrefabModificators -= MarkToUpdatePrefabModificators;
            structureInstance.EventNonSerializedUpdatePrefabModificators += MarkToUpdatePrefabModificators;
            
            structureInstance.EventNonSerializedUpdateBridgeVisuals -= OnUpdateBridgeVisuals;
            structureInstance.EventNonSerializedUpdateBridgeVisuals += OnUpdateBridgeVisuals;
            
            BuildingModesManager.GetState().EventModeActivityChangedInBuilding += OnModeActivityChangedInBuilding;
        }

        /// <summary>
        /// Removes what BindToStructureInstance added, tells the base class the view is no longer
        /// registered with the structure and drops the gathering flag.
        /// </summary>
        public void UnbindStructureInstance(PCStructureInstance structureInstance)
        {
            structureInstance.WorldObjectDisposedListeners -= OnWorldObjectDisposed;

            structureInstance.EventNonSerializedVisibilityChanged -= OnStructureNonSerializedVisibilityChanged;
            
            structureInstance.StatesManager.NonSerializedStateAddedVisualRefreshEvent -= OnStructureStateAdded;
            structureInstance.StatesManager.NonSerializedStateRemovedVisualRefreshEvent -= OnStructureStateRemoved;
            
            structureInstance.EventNonSerializedCitizenDead -= OnCitizenDeath;
            
            if (structureInstance.GetStructureContent() is IPCLogisticPriorityProvider logisticPriorityProvider)
                logisticPriorityProvider.LogisticPriority.EventPriorityChanged -= this.OnPriorityChangedEvent;
            
            structureInstance.EventNonSerializedUpdatePrefabModificators -= MarkToUpdatePrefabModificators;
            structureInstance.EventNonSerializedUpdateBridgeVisuals -= OnUpdateBridgeVisuals;
            
            BuildingModesManager.GetState().EventModeActivityChangedInBuilding -= OnModeActivityChangedInBuilding;
            
            NotifyViewWasUnregisteredFromStructures(structureInstance);
            GatheringWorkforceActive = false;
        }
        
        /// <summary>
        /// A priority change redraws the root billboard only while the priority view is shown.
        /// </summary>
        public void OnPriorityChangedEvent(PCLogisticPriority priority)
        {
            if (BuildingPriorityView.Value.IsActiveView())
            {
                RefreshRootBillboard(false);
            }
        }

        /// <summary>
        /// Moves the resource-value handler from the old deposit to the new one and applies the
        /// current value at once. With a deposit the child deposit view is wired and the deposit
        /// billboard scale and layer are used; without one the building scale is restored.
        /// BindDepositInstance passes the same instance as old and new, which still leaves exactly
        /// one subscription.
        /// </summary>
        private void OnDepositInstanceChanged(PCResourceDepositInstance oldDepositInstance, PCResourceDepositInstance newDepositInstance)
        {
            if (oldDepositInstance != null)
            {
                oldDepositInstance.EventNonSerializedDepositResourceValueChanged -= OnDepositResourceValueChanged;
            }

            if (newDepositInstance != null)
            {
                newDepositInstance.EventNonSerializedDepositResourceValueChanged -= OnDepositResourceValueChanged;
                newDepositInstance.EventNonSerializedDepositResourceValueChanged += OnDepositResourceValueChanged;
                OnDepositResourceValueChanged(newDepositInstance);

                ViewDeposit = GetComponentInChildren<PCWorldViewDeposit>();

                if (ViewDeposit != null)
                {
                    ViewDeposit.SetInjects(DepositDefaults, BuildingManager);
                    ViewDeposit.SetDepositInstance(newDepositInstance);
                }

                Billboards.SetScale(BillboardDefaults.DepositScale, BillboardDefaults.DepositContentScale);
                
                AutoRefreshLayer();
            }
            else
            {
                Billboards.SetScale(BillboardDefaults.BuildingScale, BillboardDefaults.BuildingContentScale);
            }
        }

        /// <summary>
        /// Sends the deposit's total resource percentage to every resource visual controller of
        /// every object.
        /// </summary>
        private void OnDepositResourceValueChanged(PCResourceDepositInstance depositInstance)
        {
            int totalResourcesPercent = depositInstance.GetTotalResourcesPercent();
            foreach (var obj in Objects)
            {
                foreach (var visual in obj.WorldViewResourceVisualControllers)
                {
                    visual.SetPercent(totalResourcesPercent);
                    HandleResourceRegenerationEffect(totalResourcesPercent);
                }
            }
        }

        /// <summary>
        /// Only buildings with a module production function follow function changes to keep their
        /// progress visuals current.
        /// </summary>
        protected override void RebindProgressVisualization()
        {
            base.RebindProgressVisualization();
            
            if (Structure == null)
                return;

            PCBuildingInstance buildingInstance = Structure.GetStructureContent() as PCBuildingInstance;

            if (buildingInstance == null)
                return;

            if (!buildingInstance.Functions.Any(f => f is IPCBuildingFunctionModuleProductionProvider))
                return;
            
            buildingInstance.EventFunctionActivated -= RefreshProductionVisualization;
            buildingInstance.EventFunctionActivated += RefreshProductionVisualization;

            RefreshProductionVisualization();
        }

        /// <summary>
        /// Removes the progress handler from every function's submodule and adds it only to the
        /// active function's submodule, so a function switch never leaves two sources feeding the
        /// visuals. The current progress is applied at once.
        /// </summary>
        private void RefreshProductionVisualization()
        {
            PCBuildingInstance buildingInstance = Structure.GetStructureContent() as PCBuildingInstance;

            if (buildingInstance == null)
                return;
            
            UnbindProductionVisualizationRefresh(buildingInstance);
            
            IPCBuildingFunctionModuleProductionProvider productionProvider = buildingInstance.ActiveFunction as IPCBuildingFunctionModuleProductionProvider;
                    
            if (productionProvider == null)
                return;

            productionProvider.GetProductionSubmodule().EventProductionProgressUpdated += RefreshProductionVisualization;
            
            RefreshProductionVisualization(productionProvider.GetProductionSubmodule());
        }

        private void UnbindProductionVisualizationRefresh(PCBuildingInstance buildingInstance)
        {
            foreach (var function in buildingInstance.Functions)
            {
                if (function is IPCBuildingFunctionModuleProductionProvider productionProvider)
                    productionProvider.GetProductionSubmodule().EventProductionProgressUpdated -=
                        RefreshProductionVisualization;
            }
        }

        /// <summary>
        /// Converts cycle progress into a percentage for every progress visual controller; progress
        /// 0.42 is shown as 42.
        /// </summary>
        private void RefreshProductionVisualization(PCBuildingFunctionModuleProductionSubmodule productionSubmodule)
        {
            foreach (var objectData in Objects)
            {
                if (objectData.WorldViewProgressVisualController != null)
                {
                    foreach (var progressGradient in objectData.WorldViewProgressVisualController)
                    {
                        float percent = productionSubmodule.ProductionCycle.GetProgress()*100;
                        progressGradient.SetPercent(percent);
                        HandleResourceRegenerationEffect(percent);
                    }
                }
            }
        }

        /// <summary>
        /// Listens for deposit changes and wires an already present deposit at once.
        /// </summary>
        public void BindDepositInstance(PCStructureInstance structureInstance)
        {
            structureInstance.EventNonSerializedDepositInstanceChanged -= OnDepositInstanceChanged;
            structureInstance.EventNonSerializedDepositInstanceChanged += OnDepositInstanceChanged;

            PCResourceDepositInstance depositInstance = structureInstance.GetResourceDepositInstance();

            if (depositInstance)
            {
                OnDepositInstanceChanged(depositInstance, depositInstance);
            }
        }

        public void UnbindDepositInstance(PCStructureInstance structureInstance)
        {
            structureInstance.EventNonSerializedDepositInstanceChanged -= OnDepositInstanceChanged;
        }

        /// <summary>
        /// Hides the billboards and subscribes the view to the construction command and its
        /// production cycle. The cycle-run event goes to the same handler as resume, so starting a
        /// cycle shows the same effect as resuming one.
        /// </summary>
        public void BindConstructionProductionCycleCommand(PCConstructionProductionCycleCommand constructionProductionCycleCommand)
        {
            HideAllBillboards();
            
            // Only a road whose construction is not running yet needs the colour reset when the
            // cycle first runs.
            if (Structure.GetBuildableArchetype() is PCLogisticRoad && constructionProductionCycleCommand.IsRunning() == false)
            {
                constructionProductionCycleCommand.GetProductionCycle().EventNonSerializedCycleRunned -= this.SetColorToDefault;
                constructionProductionCycleCommand.GetProductionCycle().EventNonSerializedCycleRunned += this.SetColorToDefault;
            }

            constructionProductionCycleCommand.ConstructionRunnedListeners -= OnRunCommand;
            constructionProductionCycleCommand.ConstructionRunnedListeners += OnRunCommand;
            
            constructionProductionCycleCommand.ConstructionProgressUpdatedListeners -= OnConstructionProgressUpdated;
            constructionProductionCycleCommand.ConstructionProgressUpdatedListeners += OnConstructionProgressUpdated;

            constructionProductionCycleCommand.ConstructionFinishedListeners -= OnConstructionFinished;
            constructionProductionCycleCommand.ConstructionFinishedListeners += OnConstructionFinished;

            constructionProductionCycleCommand.ConstructionCanceledListeners -= OnConstructionCanceled;
            constructionProductionCycleCommand.ConstructionCanceledListeners += OnConstructionCanceled;

            constructionProductionCycleCommand.EventConstructionFinished -= InvokeConstructionAmbientFinished;
            constructionProductionCycleCommand.EventConstructionFinished += InvokeConstructionAmbientFinished;
            
            ProductionCycle = constructionProductionCycleCommand.GetProductionCycle();
            if (ProductionCycle)
            {
                ProductionCycle.EventNonSerializedProductionResumed -= InvokeConstructionAmbientPlay;
                ProductionCycle.EventNonSerializedProductionResumed +=  InvokeConstructionAmbientPlay;
                
                ProductionCycle.EventNonSerializedProductionResumed -= OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedProductionResumed += OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedProductionBreaked -= InvokeAmbientBreak;
                ProductionCycle.EventNonSerializedProductionBreaked += InvokeAmbientBreak;
                ProductionCycle.EventNonSerializedProductionBreaked -= OnProductionCycleBreaked;
                ProductionCycle.EventNonSerializedProductionBreaked += OnProductionCycleBreaked;
                
                ProductionCycle.EventNonSerializedCycleRunned -= OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedCycleRunned += OnProductionCycleResumed;
            }
        }

        /// <summary>
        /// Removes the command handlers. Cycle handlers are removed only when the stored cycle
        /// belongs to this command, so a cycle bound later from another source is left alone; the
        /// cycle is then passed to OnProductionCycleBreaked.
        /// </summary>
        public void UnbindConstructionProductionCycleCommand(PCConstructionProductionCycleCommand constructionProductionCycleCommand)
        {
            HideAllBillboards();
            constructionProductionCycleCommand.GetProductionCycle().EventNonSerializedCycleRunned -= this.SetColorToDefault;
            
            constructionProductionCycleCommand.ConstructionRunnedListeners -= OnRunCommand;
            constructionProductionCycleCommand.ConstructionProgressUpdatedListeners -= OnConstructionProgressUpdated;
            constructionProductionCycleCommand.ConstructionFinishedListeners -= OnConstructionFinished;
            constructionProductionCycleCommand.ConstructionCanceledListeners -= OnConstructionCanceled;
            
            constructionProductionCycleCommand.EventConstructionFinished -= InvokeConstructionAmbientFinished;
            
            if (ProductionCycle == constructionProductionCycleCommand.GetProductionCycle())
            {
                ProductionCycle = constructionProductionCycleCommand.GetProductionCycle();
                
                ProductionCycle.EventNonSerializedProductionResumed -= InvokeConstructionAmbientPlay;
                ProductionCycle.EventNonSerializedProductionBreaked -= InvokeAmbientBreak;
                ProductionCycle.EventNonSerializedProductionResumed -= OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedProductionBreaked -= OnProductionCycleBreaked;
                ProductionCycle.EventNonSerializedCycleRunned -= OnProductionCycleResumed;

                OnProductionCycleBreaked(ProductionCycle);
            }
        }

        /// <summary>
        /// Deconstruction counterpart of BindConstructionProductionCycleCommand: progress is shown
        /// reverted, and collection to the heap, finish, cancel and disposal each have their own
        /// handler.
        /// </summary>
        public void BindPCDeconstructionProductionCycleCommand(PCDeconstructionProductionCycleCommand deconstructionCommand)
        {
            HideAllBillboards();
            
            deconstructionCommand.DeconstructionRunnedListeners -= OnRunCommand;
            deconstructionCommand.DeconstructionRunnedListeners += OnRunCommand;
            
            deconstructionCommand.DeconstructionProgressUpdatedListeners -= OnDeconstructionProgressUpdated;
            deconstructionCommand.DeconstructionProgressUpdatedListeners += OnDeconstructionProgressUpdated;

            deconstructionCommand.DeconstructionProductsCollectedToHeapListeners -= OnDeconstructionProductsCollectedToHeap;
            deconstructionCommand.DeconstructionProductsCollectedToHeapListeners += OnDeconstructionProductsCollectedToHeap;
            
            deconstructionCommand.DeconstructionFinishedCommandListeners -= OnDeconstructionCommandFinished;
            deconstructionCommand.DeconstructionFinishedCommandListeners += OnDeconstructionCommandFinished;

            deconstructionCommand.EventConstructionCanceled -= OnDeconstructionCanceled;
            deconstructionCommand.EventConstructionCanceled += OnDeconstructionCanceled;

            deconstructionCommand.DeconstructionDisposedListeners -= OnDemountingDisposed;
            deconstructionCommand.DeconstructionDisposedListeners += OnDemountingDisposed;
            ProductionCycle = deconstructionCommand.GetProductionCycle();
            if (ProductionCycle)
            {
                ProductionCycle.EventNonSerializedProductionResumed -= InvokeConstructionAmbientPlay;
                ProductionCycle.EventNonSerializedProductionResumed +=  InvokeConstructionAmbientPlay;
                
                ProductionCycle.EventNonSerializedProductionResumed -= OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedProductionResumed += OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedProductionBreaked -= InvokeAmbientBreak;
                ProductionCycle.EventNonSerializedProductionBreaked += InvokeAmbientBreak;
                ProductionCycle.EventNonSerializedProductionBreaked -= OnProductionCycleBreaked;
                ProductionCycle.EventNonSerializedProductionBreaked += OnProductionCycleBreaked;
                
                ProductionCycle.EventNonSerializedCycleRunned -= OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedCycleRunned += OnProductionCycleResumed;
            }
        }

        /// <summary>
        /// Same ownership check as UnbindConstructionProductionCycleCommand before the cycle
        /// handlers are removed.
        /// </summary>
        public void UnbindPCDeconstructionProductionCycleCommand(PCDeconstructionProductionCycleCommand deconstructionCommand)
        {
            deconstructionCommand.DeconstructionRunnedListeners -= OnRunCommand;
            deconstructionCommand.DeconstructionProgressUpdatedListeners -= OnDeconstructionProgressUpdated;
            deconstructionCommand.DeconstructionProductsCollectedToHeapListeners -= OnDeconstructionProductsCollectedToHeap;
            deconstructionCommand.DeconstructionFinishedCommandListeners -= OnDeconstructionCommandFinished;
            deconstructionCommand.EventConstructionCanceled -= OnDeconstructionCanceled;
            deconstructionCommand.DeconstructionDisposedListeners -= OnDemountingDisposed;
            
            if (ProductionCycle == deconstructionCommand.GetProductionCycle())
            {
                ProductionCycle = deconstructionCommand.GetProductionCycle();
                
                ProductionCycle.EventNonSerializedProductionResumed -= InvokeConstructionAmbientPlay;
                ProductionCycle.EventNonSerializedProductionBreaked -= InvokeAmbientBreak;
                ProductionCycle.EventNonSerializedProductionResumed -= OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedProductionBreaked -= OnProductionCycleBreaked;
                ProductionCycle.EventNonSerializedCycleRunned -= OnProductionCycleResumed;

                OnProductionCycleBreaked(ProductionCycle);
            }
        }
        
        /// <summary>
        /// The view is rebuilt first so the finished building's objects exist before its production
        /// cycle is bound.
        /// </summary>
        private void BindProductionCycleFromBuildCommand(PCConstructionCommand buildCommand)
        {
            AutoRefresh();

            if ((buildCommand.GetStructureInstance().GetStructureContent() is PCBuildingInstance buildingInstance) && buildingInstance != null)
            {
                BindProductionCycle(buildingInstance);
            }
        }

        
        /// <summary>
        /// Only an active function that provides module production is bound; the submodule and its
        /// cycle become the tracked ones and its finished-cycle event drives the feedback
        /// billboard.
        /// </summary>
        private void BindProductionCycle(PCBuildingInstance buildingInstance)
        {
            if (buildingInstance)
            {
                IPCBuildingFunctionModuleProductionProvider prodFunction = buildingInstance.ActiveFunction as IPCBuildingFunctionModuleProductionProvider;
            
                if (prodFunction != null)
                {
                    ProductionSubmodule = prodFunction.GetProductionSubmodule();
                    GatheringWorkforceActive = false;

                    ProductionCycle = ProductionSubmodule.ProductionCycle;
                    
                    if (ProductionCycle != null)
                    {
                        ProductionCycle.EventNonSerializedProductionResumed -= OnProductionCycleResumed;
                        ProductionCycle.EventNonSerializedProductionResumed += OnProductionCycleResumed;
                        ProductionCycle.EventNonSerializedProductionBreaked -= OnProductionCycleBreaked;
                        ProductionCycle.EventNonSerializedProductionBreaked += OnProductionCycleBreaked;
                        ProductionCycle.EventNonSerializedCycleRunned -= OnProductionCycleResumed;
                        ProductionCycle.EventNonSerializedCycleRunned += OnProductionCycleResumed;
                    }
                    
                    ProductionSubmodule.EventFinishedProductionCycle -= OnProductionCycleFinished;
                    ProductionSubmodule.EventFinishedProductionCycle += OnProductionCycleFinished;
                }
            }
        }

        /// <summary>
        /// Reports a break for the tracked cycle so its effects end, then clears both references
        /// and the gathering flag.
        /// </summary>
        private void UnbindProductionCycle()
        {
            if (ProductionCycle != null)
            {
                ProductionCycle.EventNonSerializedProductionResumed -= OnProductionCycleResumed;
                ProductionCycle.EventNonSerializedProductionBreaked -= OnProductionCycleBreaked;
                ProductionCycle.EventNonSerializedCycleRunned -= OnProductionCycleResumed;

                OnProductionCycleBreaked(ProductionCycle);
            }
            
            if (ProductionSubmodule)
            {
                ProductionSubmodule.EventFinishedProductionCycle -= OnProductionCycleFinished;
            }
            
            ProductionCycle = null;
            ProductionSubmodule = null;
            GatheringWorkforceActive = false;
        }

        /// <summary>
        /// Null entries in the list are skipped. Emergency-shift events are bound only when the
        /// building allows extended shifts, and a shift already running is shown at once because
        /// its start event will not fire again. Each workforce's usage slots get the ambient
        /// handlers.
        /// </summary>
        private void BindToWorkforce(IReadOnlyList<PCCitizenWorkforce> workforces, bool allowsExtendedShifts)
        {
            if (workforces == null)
                return;
            
            foreach (var workforce in workforces)
            {
                if (workforce)
                {
                    workforce.EventCitizenAdded -= OnWorkforceAdded;
                    workforce.EventCitizenAdded += OnWorkforceAdded;
                    workforce.EventWorkforceValueChanged -= OnWorkforceValueChanged;
                    workforce.EventWorkforceValueChanged += OnWorkforceValueChanged;
                    workforce.EventNonSerializedUnskilledWorkSlotsChanged -=
                        OnWorkforceUnskilledSlotCountChanged;
                    workforce.EventNonSerializedUnskilledWorkSlotsChanged +=
                        OnWorkforceUnskilledSlotCountChanged;

                    if (allowsExtendedShifts)
                    {
                        workforce.EventNonSerializedEmergencyShiftEnabledChanged -=
                            OnEmergencyShiftChanged;
                        workforce.EventNonSerializedEmergencyShiftEnabledChanged += OnEmergencyShiftChanged;
                        workforce.EventNonSerializedEmergencyShiftStarted -=
                            OnEmergencyShiftStarted;
                        workforce.EventNonSerializedEmergencyShiftStarted += OnEmergencyShiftStarted;
                        
                        if (workforce.IsEmergencyShiftActive)
                        {
                            SetEmergencyShiftVisibility(true);
                        }
                    }
                    
                    BindUsageSlots(workforce.GetUsageSlots());
                }
            }
        }

        /// <summary>
        /// Also removes the shift-finished handler added by OnEmergencyShiftStarted and hides the
        /// emergency-shift display for buildings that allow extended shifts.
        /// </summary>
        private void UnbindFromWorkforce(IReadOnlyList<PCCitizenWorkforce> workforces, bool allowsExtendedShifts)
        {
            if (workforces == null)
                return;
            
            foreach (var workforce in workforces)
            {
                if (workforce)
                {
                    workforce.EventCitizenAdded -= OnWorkforceAdded;
                    workforce.EventWorkforceValueChanged -= OnWorkforceValueChanged;
                    workforce.EventNonSerializedUnskilledWorkSlotsChanged -=
                        OnWorkforceUnskilledSlotCountChanged;

                    if (allowsExtendedShifts)
                    {
                        workforce.EventNonSerializedEmergencyShiftEnabledChanged -=
                            OnEmergencyShiftChanged;
                        workforce.EventNonSerializedEmergencyShiftStarted -=
                            OnEmergencyShiftStarted;
                        workforce.EventEmergencyShiftFinished -=
                            OnEmergencyShiftFinished;
                        
                        SetEmergencyShiftVisibility(false);
                    }
                    
                    UnbindUsageSlots(workforce.GetUsageSlots());
                }
            }
        }
        
        /// <summary>
        /// The finished handler is attached only while a shift runs and removes itself when the
        /// shift ends.
        /// </summary>
        private void OnEmergencyShiftStarted(PCCitizenWorkforce workforce)
        {
            workforce.EventEmergencyShiftFinished -= OnEmergencyShiftFinished;
            workforce.EventEmergencyShiftFinished += OnEmergencyShiftFinished;
            
            SetEmergencyShiftVisibility(true);
        }

        private void OnEmergencyShiftFinished(PCCitizenWorkforce workforce)
        {
            workforce.EventEmergencyShiftFinished -= OnEmergencyShiftFinished;
            
            SetEmergencyShiftVisibility(false);
        }

        /// <summary>
        /// Wires a building's range changes, workforces (or usage slots when it has no workforces
        /// and is not derelict), cluster, derelict scavenge and approach events, deposit group
        /// membership, collection-area managing, gathering workforce, highlight and production
        /// cycle to this view. Null is ignored.
        /// </summary>
        public void BindPCBuildingInstance(PCBuildingInstance buildingInstance)
        {
            if (buildingInstance == null)
                return;

            if (buildingInstance.ActiveFunction is IRangeClient rangeClient)
            {
                var buildingRange = rangeClient.GetBuildingRange();

                if (buildingRange)
                {
                    buildingRange.ActiveRangeChangedEvent -= RefreshRanges;
                    buildingRange.ActiveRangeChangedEvent += RefreshRanges;
                }
            }

            var allowsExtendedShifts = buildingInstance.Building.Asset.Data.AllowsExtendedShifts;
            
            var workforces = buildingInstance.GetWorkforces();
            
            if (workforces != null)
            {
                BindToWorkforce(workforces, allowsExtendedShifts);
            }
            else
            {
                if (IsDerelict == false)
                    BindUsageSlots(buildingInstance.GetUsageSlots());
            }

            if (buildingInstance.ClusterInfo)
            {
                buildingInstance.ClusterInfo.EventClusterSet -= OnClusterSet;
                buildingInstance.ClusterInfo.EventClusterSet += OnClusterSet;
            }

            #region Derelict
            
            if (buildingInstance.Building.IsDerelict)
            {
                buildingInstance.DerelictModulesController.EventNonSerializedScavengeRequested -= RefreshDerelictScavengeBillboard;
                buildingInstance.DerelictModulesController.EventNonSerializedScavengeRequested += RefreshDerelictScavengeBillboard;
                buildingInstance.DerelictModulesController.EventNonSerializedScavengeCompleted -= RefreshDerelictScavengeBillboard;
                buildingInstance.DerelictModulesController.EventNonSerializedScavengeCompleted += RefreshDerelictScavengeBillboard;
                buildingInstance.DerelictModulesController.EventNonSerializedScavengeCompleted -= InvokeBaseAmbientPlay;
                buildingInstance.DerelictModulesController.EventNonSerializedScavengeCompleted += InvokeBaseAmbientPlay;
                buildingInstance.DerelictModulesController.EventNonSerializedApproachAvailabilityChanged -= RefreshModuleInfoBillboard;
                buildingInstance.DerelictModulesController.EventNonSerializedApproachAvailabilityChanged += RefreshModuleInfoBillboard;
            }
            
            #endregion
            
            buildingInstance.EventNonSerializedAddedToDepositGroup -= OnAddedToDepositGroup;
            buildingInstance.EventNonSerializedAddedToDepositGroup += OnAddedToDepositGroup;
            buildingInstance.EventNonSerializedRemovedFromDepositGroup -= OnRemovedFromDepositGroup;
            buildingInstance.EventNonSerializedRemovedFromDepositGroup += OnRemovedFromDepositGroup;
            
            buildingInstance.EventNonSerializedCollectionAreaManagingChanged -= OnCollectionAreaManagingChanged;
            buildingInstance.EventNonSerializedCollectionAreaManagingChanged += OnCollectionAreaManagingChanged;
            
            buildingInstance.EventNonSerializedResourceGatheringWorkforceChanged -= OnResourceGatheringWorkforceChanged;
            buildingInstance.EventNonSerializedResourceGatheringWorkforceChanged += OnResourceGatheringWorkforceChanged;
            
            buildingInstance.EventNonSerializedHighlightChanged -= OnHighlightChanged;
            buildingInstance.EventNonSerializedHighlightChanged += OnHighlightChanged;
            
            
            BindProductionCycle(buildingInstance);
        }

      
        /// <summary>
        /// Mirror of BindPCBuildingInstance; it also removes the point-of-interest handlers added
        /// by CheckAndSetPointOfInterest and the production visualisation handlers, then unbinds
        /// the production cycle.
        /// </summary>
        public void UnbindPCBuildingInstance(PCBuildingInstance buildingInstance)
        {
            if (buildingInstance != null)
            {
                if (buildingInstance.ActiveFunction is IRangeClient rangeClient)
                {
                    var buildingRange = rangeClient.GetBuildingRange();

                    if (buildingRange)
                    {
                        buildingRange.ActiveRangeChangedEvent -= RefreshRanges;
                    }
                }
                
                var allowsExtendedShifts = buildingInstance.Building.Asset.Data.AllowsExtendedShifts;
                
                var workforces = buildingInstance.GetWorkforces();
                
                if (workforces != null)
                {
                    UnbindFromWorkforce(workforces, allowsExtendedShifts);
                }
                else
                {
                    if (IsDerelict == false)
                        UnbindUsageSlots(buildingInstance.GetUsageSlots());
                }
                    

                if (buildingInstance.ClusterInfo)
                {
                    buildingInstance.ClusterInfo.EventClusterSet -= OnClusterSet;
                }

                buildingInstance.EventNonSerializedAddedToDepositGroup -= OnAddedToDepositGroup;
                buildingInstance.EventNonSerializedRemovedFromDepositGroup -= OnRemovedFromDepositGroup;
                
                buildingInstance.EventNonSerializedCollectionAreaManagingChanged -= OnCollectionAreaManagingChanged;
                buildingInstance.EventNonSerializedResourceGatheringWorkforceChanged -= OnResourceGatheringWorkforceChanged;
                
                #region Derelict
                
                if (buildingInstance.Building.IsDerelict)
                {
                    buildingInstance.DerelictModulesController.EventNonSerializedScavengeRequested -= RefreshDerelictScavengeBillboard;
                    buildingInstance.DerelictModulesController.EventNonSerializedScavengeCompleted -= RefreshDerelictScavengeBillboard;
                    buildingInstance.DerelictModulesController.EventNonSerializedScavengeCompleted -= InvokeBaseAmbientPlay;
                    buildingInstance.DerelictModulesController.EventNonSerializedApproachAvailabilityChanged -= RefreshModuleInfoBillboard;
   
                    foreach (var module in buildingInstance.DerelictModulesController.DerelictModules)
                    {
                        if (module.PointOfInterestInstance)
                        {
                            module.PointOfInterestInstance.EventNonSerializedChangedState -= RefreshModuleInfoBillboard;
                        }
                    }
                    
                }
                
                #endregion

                buildingInstance.EventNonSerializedHighlightChanged -= OnHighlightChanged;
                
                buildingInstance.EventFunctionActivated -= RefreshProductionVisualization;
                
                UnbindProductionVisualizationRefresh(buildingInstance);
                
                UnbindProductionCycle();
            }
        }

     
        #endregion

        #region Ambient

        /// <summary>
        /// Null slots and structures that cannot have usage-slot ambient are skipped.
        /// </summary>
        private void BindUsageSlots(PCStructureContentUsageSlots usageSlots)
        {
            if (!usageSlots  || CanHaveUsageSlotsAmbient == false)
                return;
          
            usageSlots.EventUserRemoved -= OnUserRemoved;
            usageSlots.EventUserRemoved += OnUserRemoved;
            usageSlots.EventUserAddedAsActive -= OnUserAdded;
            usageSlots.EventUserAddedAsActive += OnUserAdded;
        }
        
        private void UnbindUsageSlots(PCStructureContentUsageSlots usageSlots)
        {
            if (!usageSlots || CanHaveUsageSlotsAmbient == false)
                return;
          
            usageSlots.EventUserRemoved -= OnUserRemoved;
            usageSlots.EventUserAddedAsActive -= OnUserAdded;
        }
        #endregion
        
        #region Inithialize Visibility
        
        /// <summary>
        /// Entering the default view restores the building billboard scale for construction-type
        /// buildings. Leaving it removes the building icon, gathering and deposit managing
        /// billboards and drops the gathering flag. Billboards are marked for a full refresh either
        /// way.
        /// </summary>
        public void OnDefaultViewVisibiltyChanged(bool defaultViewIsActive)
        {
            bool isConstruction = IsBuildingTypeConstruction(false);
            
            RefreshRootBillboard(defaultViewIsActive);

            if (defaultViewIsActive)
            {
                if (isConstruction)
                    Billboards.SetScale(BillboardDefaults.BuildingScale,BillboardDefaults.BuildingContentScale);
            }
            else
            {
                if (isConstruction)
                {
                    var building = Structure.GetBuildableArchetype() as PCBuilding;
               
                    Billboards.RemoveManagingBillboard(building.GetIcon());
                }
                
                GatheringWorkforceActive = false;
                
                Billboards.RemoveManagingBillboard(TerrainGridManager.ResourceGatheringWorkforceIcon);
                Billboards.RemoveManagingBillboard(CachedDefaultDepositResourceIcon);
            }
            
            MarkToRefreshBillboards();
        }
        
     

        /// <summary>
        /// Statuses are refreshed first because the warning billboards at the end read them. The
        /// root billboard is drawn in the default, priority and needs filter views; gathering,
        /// module info, scavenge and collection-area billboards only in the default view.
        /// </summary>
        public override void RefreshBillboards()
        {
            Structure.RefreshStatuses();
            
            bool defaultViewIsActive = DefaultView.Value.IsActiveView();

            if (defaultViewIsActive || BuildingPriorityView.Value.IsActiveView() || NeedsFilterView.Value.IsActiveView())
            {
                RefreshRootBillboard(defaultViewIsActive);
            }
            
            if (defaultViewIsActive && Structure)
            {
                if (Structure.GetStructureContent() is PCBuildingInstance buildingInstance)
                {
                    RefreshResourceGatheringWorkforceBillboard(buildingInstance.IsResourceGatheringWorkforceActivated());
                    RefreshModuleInfoBillboard();
                    RefreshDerelictScavengeBillboard();

                    // Collection-area billboards appear only for visible structures with managing
                    // switched on, and are turned off for buildings with a derelict controller.
                    bool collectionAreaManagingIsActive = buildingInstance.IsCollectionAreaManagingActivated() && Structure.Visibility != PCTerrainGridTileVisibilityController.Visibility.Invisible;
                    bool depositGroupSelected = false;
                    bool depositGroupHighlighted = false;
                    if (collectionAreaManagingIsActive)
                    {
                        if (DepositGroupSelectionController.SelectedDepositGroup != null && DepositGroupSelectionController.SelectedDepositGroup.SelectedBuildings.Contains(buildingInstance))
                            depositGroupSelected = true;
                  
                        if (DepositGroupSelectionController.HighlightedDepositGroup != null && DepositGroupSelectionController.HighlightedDepositGroup.SelectedBuildings.Contains(buildingInstance))
                            depositGroupHighlighted = true;
                    }
                    
                    RefreshCollectionAreaManagingBillboards(collectionAreaManagingIsActive && buildingInstance.DerelictModulesController == null, depositGroupSelected, depositGroupHighlighted
                    );
                }
            }

            RefreshAllWarningStructuresStatesBillboards();
        }
        
        /// <summary>
        /// Needs a building instance whose active function is not scavenging, and the structure
        /// must not be a secondary member of a state group. It must also be a spaceship, repair
        /// companion, logistic hub container or bridge road, or have no deposit, or produce its
        /// deposit through a group.
        /// </summary>
        private bool CanHaveWarningStateBillboards()
        {
            if (!Structure)
                return false;

            if (Structure.StatesManager.IsStructureInGroupAndNotMain())
                return false;

            PCBuildingInstance buildingInstance = Structure.GetStructureContent() as PCBuildingInstance;
            PCBuilding building = Structure.GetBuildableArchetype() as PCBuilding;

            PCStructureContent content = Structure.GetStructureContent();
            EStructureType structureType = content ? content.GetStructureType() : EStructureType.NONE;

            return (structureType == EStructureType.spaceship ||
                    structureType == EStructureType.repairCompanion ||
                    structureType == EStructureType.logisticHubContainer ||
                    (structureType == EStructureType.Road && ((PCLogisticRoadInstance)content).IsBridge()) ||
                    (Structure.HasResourceDepositInstance() == false || building.Asset.Data.UseGroupForDepositProduction)) &&
                   (buildingInstance && !(buildingInstance.ActiveFunction is PCBuildingFunctionScavenge));
        }
        #endregion

        #region Workforce
        private void OnClusterSet()
        {
            RefreshStructureDetailsView();
        }
        #endregion

        #region StructureStates

        public void OnStructureStateAdded(PCStructureStatesManager statesManager, PCStructureStateData.StructureState stateAdded)
        {
            RefreshWarningStructureStateBillboard(stateAdded);
            Billboards.RefreshTooltipsOnStructureStateBillboards();
        }
        
        public void OnStructureStateRemoved(PCStructureStatesManager statesManager, PCStructureStateData.StructureState stateRemoved)
        {
            Billboards.RemoveWarningStructureStateBillboard(stateRemoved);
            Billboards.RefreshTooltipsOnStructureStateBillboards();
        }
        
        public void RefreshAllWarningStructuresStatesBillboards()
        {
        
            if (Structure == null || Structure.StatesManager == null || Structure.StatesManager.CurrentStates == null)
            {
                Debug.LogError(gameObject.name);
            }
            
            IReadOnlyCollection<PCStructureStateData.StructureState> statesCollection = Structure.StatesManager.CurrentStates;
           
            if (statesCollection.IsNullOrEmpty() || !CanHaveWarningStateBillboards()) 
                return;

            // TankProductionStopped takes over: while it is present, only its billboard is
            // refreshed and the other states are left as they are.
            if (statesCollection.Contains(PCStructureStateData.StructureState.TankProductionStopped))
            {
                RefreshWarningStructureStateBillboard(PCStructureStateData.StructureState.TankProductionStopped);
            }
            else
            {
                foreach (var state in statesCollection)
                {
                    RefreshWarningStructureStateBillboard(state);
                }
            }
            
            Billboards.RefreshTooltipsOnStructureStateBillboards();
        }

        /// <summary>
        /// A death state outside the needs filter view is valid only if CanShowDeathStatus allows
        /// it. Valid states are drawn in the default view. Outside the default view the billboard
        /// is removed, except for a valid death state while the needs filter view is active, which
        /// is kept.
        /// </summary>
        public void RefreshWarningStructureStateBillboard(PCStructureStateData.StructureState stateType)
        {
            if (CanHaveWarningStateBillboards() == false)
                return;

            bool validState = true;
            
            if (Structure == null || Structure.WasDisposed())
                validState = false;

            bool stateIsDeath = stateType == PCStructureStateData.StructureState.Dead;
            bool filterView = NeedsFilterView.Value.IsActiveView();
            
            if (validState && stateIsDeath && !filterView)
            {
                if (!CanShowDeathStatus())
                    validState = false;
            }
            
            if (validState && DefaultView.Value.IsActiveView())
            {
                Billboards.RefreshWarningStructureStateBillboard(stateType, this);
            }
            else if(!validState || !stateIsDeath || !filterView)
            {
                Billboards.RemoveWarningStructureStateBillboard(stateType);
            }
        }
        
        /// <summary>
        /// False when the current status categories already cover the death causes in all tribes,
        /// and for missing or disposed structures.
        /// </summary>
        public bool CanShowDeathStatus()
        {
            if (Structure && !Structure.WasDisposed())
            {
                if (Structure.DidCurrentStatusesCategoriesCoverDeathCausesInAllTribes())
                    return false;

                return true;
            }

            return false;
        }
        #endregion
        #region GatheringResourcesView

        
        /// <summary>
        /// In the default view, a building highlighted or selected through a deposit group does not
        /// show its own gathering billboard. The scavenge ambient follows only real changes on a
        /// derelict that is being scavenged.
        /// </summary>
        private void OnResourceGatheringWorkforceChanged(bool active, bool wasChange)
        {
            if (active && DefaultView.Value.IsActiveView() && IsCurrentlyHighlightedOrSelectedByDepositGroup()) //is in deposit group and in deposit group is active this panel, than dont active panel
                active = false;
            
            GatheringWorkforceActive = active;

            RefreshResourceGatheringWorkforceBillboard(GatheringWorkforceActive);
            
            if (wasChange && IsDerelictDuringScavenging)
            {
                InvokeScavengeAmbientPlay(GatheringWorkforceActive);
            }
        }

        /// <summary>
        /// When the structure stops being invisible, the gathering billboard is redrawn from the
        /// stored flag.
        /// </summary>
        private void OnStructureNonSerializedVisibilityChanged()
        {
            if (Structure.Visibility != PCTerrainGridTileVisibilityController.Visibility.Invisible)
            {
                RefreshResourceGatheringWorkforceBillboard(GatheringWorkforceActive);
            }
        }

        /// <summary>
        /// The gathering billboard is drawn only in the default view, for a non-derelict building
        /// with an active scavenge function that is not fog-hidden or is fully visible; in every
        /// other default-view case it is removed.
        /// </summary>
        public void RefreshResourceGatheringWorkforceBillboard(bool active)
        {
            if (DefaultView.Value.IsActiveView())
            {
                if (active && Structure.GetStructureContent().IsBuilding() &&
                             Structure.GetStructureContent() is PCBuildingInstance buildingInstance &&
                             buildingInstance.Building.IsDerelict == false &&
                             buildingInstance.ActiveFunction is PCBuildingFunctionScavenge && 
                             ((!buildingInstance.Building.Asset.Data.HiddenInFog || Structure.Visibility == PCTerrainGridTileVisibilityController.Visibility.Visible)))
                {
                    Billboards.AddWorkforceBillboard(TerrainGridManager.ResourceGatheringWorkforceIcon, null, new Color(0.2f, 0.4f, 0.8f), 1, true);
                }
                else
                {
                    Billboards.RemoveWorkforceBillboard(TerrainGridManager.ResourceGatheringWorkforceIcon);
                }
            }
        }
        #endregion
        
        #region DerelictScavenge

        /// <summary>
        /// Polled by the scavenge billboard as its outer filler value; zero when there is no
        /// derelict controller.
        /// </summary>
        private float UpdateDerelictScavengeFill()
        {
            if (Structure.GetStructureContent() is PCBuildingInstance buildingInstance && buildingInstance.DerelictModulesController)
            {
                return buildingInstance.DerelictModulesController.ScavengeProgressPercent;
            }
            
            return 0;
        }
        /// <summary>
        /// In the default view, a derelict with a module being scavenged gets an interactable green
        /// billboard with a tooltip and a live filler from UpdateDerelictScavengeFill; otherwise
        /// that billboard is removed.
        /// </summary>
        private void RefreshDerelictScavengeBillboard()
        {
            if (!DefaultView.Value.IsActiveView())
                return;
            
            if (Structure.GetStructureContent() is PCBuildingInstance buildingInstance)
            {
                if (buildingInstance.Building.IsDerelict && buildingInstance.DerelictModulesController.IsAnyModuleDuringScavenging())
                {
                    var billboardData = Billboards.AddWorkforceBillboard(TerrainGridManager.DerelictResourceGatheringWorkforceIcon,
                        null,
                        new Color(0.5f, 0.78f, 0.04f),
                        1f,
                        false) as PCRootBillboardData;
                    if (billboardData != null)
                    {
                        billboardData.IsInteractableForced = true;
                        billboardData.SetBillboardTooltip(LocalizationStaticKeys.BUILDINGPANEL_Derelict_ScavengingInProgress.GetTranslationFromId());
                        billboardData.EnableHorizontalFiller = true;
                        billboardData.EnableIconOutline = true;
                        billboardData.Updatable = true;
                        billboardData.OuterFillerColor = new Color(0.5f, 0.78f, 0.04f);
                        billboardData.OuterFillerFunc = UpdateDerelictScavengeFill;
                    }
                }
                else
                {
                    Billboards.RemoveWorkforceBillboard(TerrainGridManager.DerelictResourceGatheringWorkforceIcon);
                }
            }
        }
        #endregion
        
        #region PoI
        /// <summary>
        /// Chooses one module info billboard for a derelict building that has points of interest or
        /// repeatable events. Scavenging, or any quest or event marker on the structure, clears it.
        /// Otherwise a Suspicious point of interest wins, quest ones first; failing that, a
        /// Suspicious module that can be approached shows the approaching or the repeatable icon;
        /// otherwise everything is cleared.
        /// </summary>
        public void RefreshModuleInfoBillboard()
        {
            if (!DefaultView.Value.IsActiveView())
                return;
            
            if (!(Structure.GetStructureContent() is PCBuildingInstance buildingInstance))
                return;

            if (!buildingInstance.DerelictModulesController || !buildingInstance.DerelictModulesController.DerelictModules.Any(m => m.PointOfInterestInstance || !m.GetRepeatableEvent.IsNullOrEmpty()))
                return;

            void ClearAllBillboards()
            {
                ClearPoIBillboards();
                ClearApproachBillboards();
            }
            
            void ClearApproachBillboards()
            {
                Billboards.RemoveWorkforceBillboard(TerrainGridManager.RepeatableIcon);
                Billboards.RemoveWorkforceBillboard(TerrainGridManager.ApproachingIcon);
            }
            void ClearPoIBillboards()
            {
                Billboards.RemoveWorkforceBillboard(TerrainGridManager.PointOfInterestQuestIcon);
                Billboards.RemoveWorkforceBillboard(TerrainGridManager.PointOfInterestIcon);
            }
            
            void SetBillboard(Sprite icon)
            {
                ModuleInfoBillboard = Billboards.AddOrRefreshBillboard(EBillboardType.Root, null, icon, new Color(0.8f, 0.8f, 0f));
            }

            if (ModuleInfoBillboard != null)
            {
                ModuleInfoBillboard.EventBillboardClicked -= SelectStructureOnMap;
            }

            if (buildingInstance.DerelictModulesController.IsAnyModuleDuringScavenging()) //Its already in Scavenge Billboard
            {
                ClearAllBillboards();
                return;
            }

            if (QuestConditionsForMarkersDictionary.Any() || AnyEventsMarkedOnStructure)
            {
                ClearAllBillboards();
                return;
            }
            
            // Ordering by the quest flag in descending order puts quest points of interest before
            // ordinary ones.
            var modules = buildingInstance.DerelictModulesController.DerelictModules.Where(m => m.PointOfInterestInstance && m.PointOfInterestInstance.CurrentState == PCPointOfInterestInstance.State.Suspicious).OrderByDescending(m => m.PointOfInterestInstance.Data.Asset.Data.QuestPoI);
            
            PCBuildingDerelictModule derelictModule = modules.FirstOrDefault();

            if (derelictModule)
            {
                ClearApproachBillboards();
                SetBillboard(derelictModule.PointOfInterestInstance.Data.Asset.Data.QuestPoI ? TerrainGridManager.PointOfInterestQuestIcon : TerrainGridManager.PointOfInterestIcon);
                
            }
            else if(buildingInstance.DerelictModulesController.IsStateReachedByAnyModule(PCBuildingDerelictModule.State.Suspicious) && buildingInstance.DerelictModulesController.CanApproachForEvent()) 
            {
                ClearPoIBillboards();
                if (buildingInstance.DerelictModulesController.ApproachingEvent)
                {
                    Billboards.RemoveWorkforceBillboard(TerrainGridManager.RepeatableIcon);
                    SetBillboard(TerrainGridManager.ApproachingIcon);
                }
                else
                {
                    Billboards.RemoveWorkforceBillboard(TerrainGridManager.ApproachingIcon);
                    SetBillboard(TerrainGridManager.RepeatableIcon);
                    ModuleInfoBillboard.SetBillboardTooltip(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_QuestBuildingName.GetTranslationFromId(), LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_QuestBuildingDescription.GetTranslationFromId());
                }
                
            }
            else
            {
                ClearAllBillboards();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Records the event and redraws the event billboard: a count label when several events
        /// target the structure, or for a single event a live timeout filler, a click that starts
        /// the timeout, and a tooltip chosen by building kind. It then plays the point-of-interest
        /// effect and hides quest billboards, keeping their entries.
        /// </summary>
        private void ShowEventBillboard(PCGameEventInstance eventInstance, PCStructureInstance structureInstance)
        {
            if (structureInstance != Structure)
                return;
            
            if (!DelayedEventInstancesForMarkersList.Contains(eventInstance))
            {
                DelayedEventInstancesForMarkersList.Add(eventInstance);
            }
            
            int eventsCount = DelayedEventInstancesForMarkersList.Count;

            if (eventsCount > 1)
            {
                DelayedEventsBillboardsData = DelayedEventsBillboards.AddOrRefreshBillboard(EBillboardType.Root, DelayedEventInstancesForMarkersList.Count.ToString(), TerrainGridManager.PointOfInterestQuestIcon, new Color(0.79607844f,0.5058824f,0.2901961f),1,false,false,false,null,"",false, EBillboardBackgroundStyle.NoDefaultBgNoOutline,ERootBillboardFillerStyle.OuterFiller);
            }
            else
            {
                DelayedEventsBillboardsData = DelayedEventsBillboards.AddOrRefreshBillboard(EBillboardType.Root, "", TerrainGridManager.PointOfInterestQuestIcon, new Color(0.79607844f,0.5058824f,0.2901961f));
                PCRootBillboardData rootBillboardData = (PCRootBillboardData)DelayedEventsBillboardsData;
           
                if (rootBillboardData == null)
                    return;
                
                PCTimeTickBasedEvent tickBasedEvent = GameEventsManager.GetState().TimeoutsController.GetTickBasedEventByEventInstance(eventInstance);
                
                rootBillboardData.Updatable = true;
                rootBillboardData.AdditionalHorizontalOffset = 3f;
                rootBillboardData.OuterFillerValue = tickBasedEvent.Percent;
                rootBillboardData.OuterFillerFunc = RefreshQuestBillboardFill;
                rootBillboardData.EventBillboardClicked += CallEventOnBillboardClick;
                
                var building = structureInstance.ProvideBuilding;
                if (building == null || building.IsDerelict || building.Asset.Data.UseGroupForDepositProduction)
                {
                    rootBillboardData.SetBillboardTooltip(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_QuestBuildingName.GetTranslationFromId(), LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_QuestClusterDescription.GetTranslationFromId());
                }
                else
                {
                    rootBillboardData.SetBillboardTooltip(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_EventName.GetTranslationFromId(), LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_EventDescription.GetTranslationFromId());
                }
            }
            
            AddOneShotEffect(TerrainGridManager.POIEffectObject, true, true);
                    
            RefreshModuleInfoBillboard();
                    
            HideQuestBillboardsFromDictionary();
        }
        
        
        /// <summary>
        /// Polled by the event billboard; shows the first event's timeout percentage, or 1 when
        /// there is no event or no timeout for it.
        /// </summary>
        private float RefreshQuestBillboardFill()
        {
            PCGameEventInstance instance = DelayedEventInstancesForMarkersList.FirstOrDefault();
            if (!instance)
                return 1;
            
            PCTimeTickBasedEvent tickBasedEvent = GameEventsManager.GetState().TimeoutsController.GetTickBasedEventByEventInstance(instance);
            if (!tickBasedEvent)
                return 1;
            
            return tickBasedEvent.Percent;
        }
        /// <summary>
        /// Starts the timeout of the first recorded event; with no events nothing happens.
        /// </summary>
        public void CallEventOnBillboardClick()
        {
            if (DelayedEventInstancesForMarkersList.Any())
            {
                GameEventsManager.GetState().TimeoutsController.StartTimeoutEvent(DelayedEventInstancesForMarkersList.First());
            }
        }
        
      
        /// <summary>
        /// Removes the click handler and the root billboard, then lets OnEventBillboardRemoved
        /// decide what takes its place.
        /// </summary>
        private void HideEventBillboard(PCGameEventInstance eventInstance, PCStructureInstance structureInstance)
        {
            if (structureInstance != Structure)
                return;

            DelayedEventsBillboardsData.EventBillboardClicked -= CallEventOnBillboardClick;
            DelayedEventsBillboards.RemoveBillboard(EBillboardType.Root, TerrainGridManager.PointOfInterestQuestIcon);
            
            OnEventBillboardRemoved(eventInstance, structureInstance);
        }
        
        /// <summary>
        /// With events left, the billboard is drawn again from the first one so the count is
        /// current; with none left, the stored quest billboards come back.
        /// </summary>
        private void OnEventBillboardRemoved(PCGameEventInstance eventInstance, PCStructureInstance structureInstance)
        {
            if (DelayedEventInstancesForMarkersList.Any())
            {
                DelayedEventInstancesForMarkersList.Remove(eventInstance);
            }
            
            if (DelayedEventInstancesForMarkersList.Any())
            {
                ShowEventBillboard(DelayedEventInstancesForMarkersList.First(), structureInstance);
            }
            else
            {
                ShowQuestBillboardsFromDictionary();
            }

            RefreshModuleInfoBillboard();
        }
        #endregion

        #region Quests
        /// <summary>
        /// The condition is recorded even while events are shown, so it can be restored later, but
        /// nothing is drawn while any event is present. Several conditions show a count label; a
        /// single one gets a click handler and a tooltip.
        /// </summary>
        private void ShowQuestBillboard(string questConditionID, PCStructureInstance structureInstance, PCQuestsLocationController.MarkerType markerType, PCQuest quest)
        {
            if (structureInstance != Structure)
                return;
            
            if (!QuestConditionsForMarkersDictionary.ContainsKey(questConditionID))
            {
                QuestConditionsForMarkersDictionary[questConditionID] = new Tuple<PCQuest, PCQuestsLocationController.MarkerType>(quest, markerType);
            }
            
            if (DelayedEventInstancesForMarkersList.Any())
            {
                return;
            }
            
            Sprite icon = TerrainGridManager.BillboardIconsCollection.GetQuestMarkerIconBasedOnMarkerType(markerType);

            if (QuestConditionsForMarkersDictionary.Count > 1)
            {
                QuestConditionsBillboardsData = QuestConditionsBillboards.AddOrRefreshBillboard(EBillboardType.Root, QuestConditionsForMarkersDictionary.Count.ToString(), icon, new Color(0.79607844f,0.5058824f,0.2901961f),1,false);
            }
            else
            {
                QuestConditionsBillboardsData = QuestConditionsBillboards.AddOrRefreshBillboard(EBillboardType.Root, "", icon, new Color(0.79607844f,0.5058824f,0.2901961f),1,false);
                PCRootBillboardData rootBillboardData = (PCRootBillboardData)QuestConditionsBillboardsData;
                
                if (rootBillboardData == null)
                    return;

                rootBillboardData.AdditionalHorizontalOffset = 4f;
                rootBillboardData.EventBillboardClicked += CallOnQuestBillboardClick;
                
                // The dictionary key is the quest id followed by the condition id, so the quest
                // id's length is cut off: with quest id Q7 the key Q7Cond2 gives Cond2.
                var targetCondition = quest.Asset.SuccessConditionDescriptions.FirstOrDefault(c => c.Id.Equals(questConditionID.Substring(quest.Asset.Data.ID.Length)));
                if (targetCondition != null)
                    rootBillboardData.SetBillboardTooltip(quest.Name, quest.GetConditionDescriptionText(targetCondition));
                else
                    Debug.LogError("Condition not found - questConditionID: " + questConditionID
                                    + " " + questConditionID.Substring(quest.Asset.Data.ID.Length));
            }
            
            RefreshModuleInfoBillboard();
        }
        
        private void HideQuestBillboard(string questConditionID, PCStructureInstance structureInstance)
        {
            HideQuestBillboardsAndRemoveFromDictionaryIfNeeded(questConditionID, structureInstance);
        }

        /// <summary>
        /// visualOnly hides the billboard but keeps the dictionary entry, so the condition can be
        /// shown again once events are gone.
        /// </summary>
        private void HideQuestBillboardsAndRemoveFromDictionaryIfNeeded(string questConditionID, PCStructureInstance structureInstance, bool visualOnly = false)
        {
            if (structureInstance != Structure)
                return;
            
            QuestConditionsBillboardsData.EventBillboardClicked -= CallOnQuestBillboardClick;
            QuestConditionsBillboards.HideBillboard(QuestConditionsBillboardsData);
            OnQuestBillboardRemoved(questConditionID, structureInstance,visualOnly);
        }

        /// <summary>
        /// After an entry is removed, the billboard is drawn again from the first remaining
        /// condition. When called while events are present, ShowQuestBillboard returns early, so
        /// the billboard stays hidden.
        /// </summary>
        private void OnQuestBillboardRemoved(string questConditionID, PCStructureInstance structureInstance, bool visualOnly = false)
        {
            if (!visualOnly && QuestConditionsForMarkersDictionary.Any())
            {
                QuestConditionsForMarkersDictionary.Remove(questConditionID);
            }

            if (QuestConditionsForMarkersDictionary.Any())
            {
                var firstCondition = QuestConditionsForMarkersDictionary.First();
                
                ShowQuestBillboard(firstCondition.Key, structureInstance, firstCondition.Value.Item2, firstCondition.Value.Item1);
            }

            RefreshModuleInfoBillboard();
        }
        
        /// <summary>
        /// With visualOnly set nothing is removed, and ShowQuestBillboard only adds missing keys,
        /// so the dictionary is not changed while its keys are enumerated.
        /// </summary>
        private void HideQuestBillboardsFromDictionary()
        {
            if (!QuestConditionsForMarkersDictionary.Any())
                return;

            foreach (var key in QuestConditionsForMarkersDictionary.Keys)
            {
                HideQuestBillboardsAndRemoveFromDictionaryIfNeeded(key, Structure, true);
            }
        }
        
        /// <summary>
        /// Each call redraws the same root billboard, so the last condition enumerated sets the
        /// icon and the label holds the total count.
        /// </summary>
        private void ShowQuestBillboardsFromDictionary()
        {
            if (!QuestConditionsForMarkersDictionary.Any())
                return;

            foreach (var key in QuestConditionsForMarkersDictionary.Keys)
            {
                ShowQuestBillboard(key, Structure, QuestConditionsForMarkersDictionary[key].Item2, QuestConditionsForMarkersDictionary[key].Item1);
            }
        }

        public void CallOnQuestBillboardClick()
        {
        }
        #endregion
        
        #region HighlightView

        /// <summary>
        /// Selects the attached structure on the map, used as a click handler; without an instance
        /// nothing happens.
        /// </summary>
        private void SelectStructureOnMap()
        {
            if (_StructureInstance == null)
                return;
            
            TerrainGridSelectionController.SelectStructure(_StructureInstance);
        }
        #endregion

        #region Listeners
        
        /// <summary>
        /// The structure argument is ignored; the whole range highlight is refreshed.
        /// </summary>
        private void RefreshRanges(PCStructureInstance obj)
        {
            WorldViewController.RangesHighlightController.RequestRefresh(true, true);
        }
        #endregion

        #region DepositGroups

        private void OnAddedToDepositGroup(PCDepositGroup depositGroup)
        {
            MarkToRefreshBillboards();
        }
        
        private void OnRemovedFromDepositGroup(PCDepositGroup depositGroup)
        {
            MarkToRefreshBillboards();
        }
        
        /// <summary>
        /// An invisible structure is treated as inactive, and becoming inactive also clears the
        /// deposit group highlight.
        /// </summary>
        private void OnCollectionAreaManagingChanged(bool active, bool selected, bool inCurrentSelectionArea)
        {
            active = active && Structure.Visibility != PCTerrainGridTileVisibilityController.Visibility.Invisible;
            RefreshCollectionAreaManagingBillboards(active, selected, inCurrentSelectionArea);

            if (!active)
                OnHighlightChanged(active);
        }

        /// <summary>
        /// Managing billboards change only in the default view and only while deposit billboards
        /// are enabled.
        /// </summary>
        public void RefreshCollectionAreaManagingBillboards(bool active, bool selected, bool inCurrentSelectionArea)
        {
            if (DefaultView.Value.IsActiveView() && DepositGroupSelectionController.DepositBillboardsEnabled)
            {
                if (active)
                {
                    AddManagingBillboard(Color.white, true);
                }
                else
                {
                    Billboards.RemoveManagingBillboard(CachedDefaultDepositResourceIcon);
                }
            }
        }
        
        /// <summary>
        /// Falls back to the collection-area icon when there is no deposit or its first entry has
        /// no resource.
        /// </summary>
        private Sprite GetFirstResourceIconFromResourceDeposit()
        {
            var resourceDepositInstance = Structure.GetResourceDepositInstance();
            Sprite icon = TerrainGridManager.ManagingCollectionAreaIcon;
            
            if (!resourceDepositInstance)
                return icon;

            PCResource resource = resourceDepositInstance.ResourceDepositsCollection.ValueByResource.FirstOrDefault().Key;
                
            if (!resource)
                return icon;
                
            return resource.Icon;
        }

        /// <summary>
        /// Falls back to the collection-area icon when nothing was cached.
        /// </summary>
        public Sprite GetCachedFirstResourceIconFromResourceDeposit()
        {
            if (!CachedDefaultDepositResourceIcon)
                return TerrainGridManager.ManagingCollectionAreaIcon;

            return CachedDefaultDepositResourceIcon;
        }

        

        /// <summary>
        /// Old hover handlers are dropped by assigning null. A hover handler is added only in the
        /// deposit group filter view when not editing; with raycastDisabled the billboard is made
        /// non-interactable instead.
        /// </summary>
        public void AddManagingBillboard(Color color, bool raycastDisabled = false)
        {
            PCBillboardData billboardData = Billboards.AddManagingBillboard(CachedDefaultDepositResourceIcon, null, color, 1, Structure.GetResourceDepositInstance()?.GetResourceDeposit()?.Asset);
            
            billboardData.EventBillboardHoverChanged = null;
            
            if (!raycastDisabled)
            {
                if (DepositGroupFilterView.Value.IsActiveView() && DepositGroupSelectionController.IsDuringEditing() == false)
                    billboardData.EventBillboardHoverChanged += OnManagingBillboardHoverChangedInDepositGroupFilterView;
            }
            else
                billboardData.IsInteractableForced = false;
        }

        /// <summary>
        /// Hovering highlights the mesh; leaving resets it unless the structure is still selected
        /// or highlighted directly or through a deposit group.
        /// </summary>
        private void OnManagingBillboardHoverChangedInDepositGroupFilterView(bool hovered)
        {
            if (!DepositGroupFilterView.Value.IsActiveView())
                return;

            if (hovered)
            {
                SetInteractionMeshColor(PCWorldViewController.EInteractionState.Highlighted);
            }
            else
            {
                if (!IsCurrentlyHighlightedOrSelected())
                    TryResetMeshColor();
            }
        }

        public bool IsCurrentlyHighlightedOrSelected()
        {
            return IsCurrentlyHighlightedOrSelectedDirectly() || IsCurrentlyHighlightedOrSelectedByDepositGroup();
        }
        
        public bool IsCurrentlyHighlightedOrSelectedDirectly()
        {
            return this == TerrainGridSelectionController.SelectedViewBase ||
                   this == TerrainGridSelectionController.CurrentHighlightedViewBase;
        }
        
        /// <summary>
        /// True when the building belongs to the selected or the highlighted deposit group;
        /// non-building content is never part of one.
        /// </summary>
        public bool IsCurrentlyHighlightedOrSelectedByDepositGroup()
        {
            PCBuildingInstance buildingInstance = Structure.GetStructureContent() as PCBuildingInstance;
            
            if (buildingInstance == null)
                return false;
            
            return ((DepositGroupSelectionController.SelectedDepositGroup != null &&
                    DepositGroupSelectionController.SelectedDepositGroup.SelectedBuildings.Contains(
                        buildingInstance)) ||
                   (DepositGroupSelectionController.HighlightedDepositGroup != null &&
                    DepositGroupSelectionController.HighlightedDepositGroup.SelectedBuildings.Contains(
                        buildingInstance)));
        }

        /// <summary>
        /// Records after base selection whether this view ended up directly selected or
        /// highlighted.
        /// </summary>
        public override void Select()
        {
            base.Select();
            WasTransmissionProviderSelectedAfterTransmission = IsCurrentlyHighlightedOrSelectedDirectly();
        }

        [SerializeField] private bool WasTransmissionProviderSelectedAfterTransmission = false;

        /// <summary>
        /// Turning the glow off is skipped while the view is directly selected or highlighted, so
        /// the selection glow is kept. Deactivation also removes the managing billboard when
        /// deposit billboards are enabled.
        /// </summary>
        private void OnHighlightChanged(bool active)
        {
            if (active || IsCurrentlyHighlightedOrSelectedDirectly() == false)
            {
                UpdateRenderersEmission(active, DepositGroupSelectionController.DepositGroupHighlightStructureColor);
            }

            if (!active && DepositGroupSelectionController.DepositBillboardsEnabled)
            {
                Billboards.RemoveManagingBillboard(CachedDefaultDepositResourceIcon);
            }
        }

        /// <summary>
        /// Content with a logistic priority glows in its priority's colour; other content has its
        /// glow turned off.
        /// </summary>
        public void UpdateRenderEmissionForBuildingPriorityView()
        {
            if (Structure.GetStructureContent() is IPCLogisticPriorityProvider logisticPriorityProvider)
            {
                var logisticPriorityValue = logisticPriorityProvider.LogisticPriority.GetPriority();
                UpdateRenderersEmission(true, Defaults.PriorityVisualDefinition.GetDefinition(logisticPriorityValue).GetColor());
            }
            else
            {
                UpdateRenderersEmission(false, Color.black);
            }
        }
        
        /// <summary>
        /// Inactive requests use intensity 0; the default -1 uses the day phase's hover brightness.
        /// The same colour is passed as the ignored colour for the deposit.
        /// </summary>
        public void UpdateRenderersEmission(bool active, Color color, float intensity = -1)
        {
            UpdateRenderersEmission(active, color,  color, !active ? 0 : intensity > -1 ? intensity : PCDayPhaseSettingsManager.Instance.GetHoverBrightness());
        }

        /// <summary>
        /// Per-channel tolerance; changes of 0.001 or less count as the same colour.
        /// </summary>
        private bool IsCurrentRendererEmissionColorDifferentThen(Color color, float error = 0.001f)
        {
            return Mathf.Abs(CurrentRendererEmissionColor.r - color.r) > error ||
                   Mathf.Abs(CurrentRendererEmissionColor.g - color.g) > error ||
                   Mathf.Abs(CurrentRendererEmissionColor.b - color.b) > error ||
                   Mathf.Abs(CurrentRendererEmissionColor.a - color.a) > error;
        }

        /// <summary>
        /// Intensity changes up to 0.15 count as the same; a request for 1.6 while 1.5 is shown is
        /// skipped.
        /// </summary>
        private bool IsCurrentRendererEmissionIntensityDifferentThen(float intensity, float error = 0.15f)
        {
            return Mathf.Abs(CurrentRendererEmissionIntensity - intensity) > error;
        }

        /// <summary>
        /// Skipped unless lazy is set or the active flag, colour or intensity changed beyond the
        /// tolerances. Object renderers change only when switching off, without a structure, or
        /// when the structure has no command and no states, so warning and construction looks are
        /// kept while active. Tile helpers and the layer follow every accepted change, and the
        /// deposit view is updated on every call.
        /// </summary>
        public void UpdateRenderersEmission(bool active, Color color, Color ignoredColor, float intensity, bool lazy = false, List < PCResource > onlyResources = null)
        {
            if (lazy || CurrentRendererEmissionActive != active || IsCurrentRendererEmissionColorDifferentThen(color, 0.001f) || IsCurrentRendererEmissionIntensityDifferentThen(active ? intensity : 0, 0.15f))
            {
                CurrentRendererEmissionActive = active;
                CurrentRendererEmissionColor = color;
                CurrentRendererEmissionIntensity = active ? intensity : 0;

                if (!active || !ExistStructureInstance || (!IsAnyConstructionOrDeconstructionCommand() && !Structure.StatesManager.HasAnyState()))
                {
                    foreach (var objectData in Objects)
                    {
                        if (lazy)
                        {
                            objectData.UpdateRenderersEmission(active, color, intensity);
                        }
                        else
                        {
                            objectData.ImmediateUpdateRenderersEmission(active, color, intensity);
                        }
                    }
                }
                
                if (ExistStructureInstance)
                {
                    PCTerrainGridSelectionController.UpdateTileObjectRendererHelpersEmission(Structure.OccupiedTiles, active, color);
                }

                RefreshLayer(active);
            }
            
            if (ViewDeposit)
            {
                ViewDeposit.ImmediateUpdateRenderersEmission(active, color, ignoredColor, onlyResources);
            }
        }
        
        /// <summary>
        /// Turns every collider of every object on or off.
        /// </summary>
        public void EnableColliders(bool active)
        {
            foreach (var objectData in Objects)
            {
                foreach (var coll in objectData.Colliders)
                {
                    if (coll)
                        coll.enabled = active;
                }
            }
        }
        #endregion

        #region Destroy

        /// <summary>
        /// Removes the handlers added in Initialize and RefreshVisibility. During a reload or quit
        /// the global managers are not touched and the view is not unmarked through its flag.
        /// References and events are then cleared and the view is removed from the shared
        /// modificator set before the base destroy runs.
        /// </summary>
        public override void OnDestroy()
        {
            if (ExistStructureInstance)
            {
                Structure.EventVisibilityFirstRevealed -= RefreshVisibility;
            }
            
            if (_StructureInstance != null)
            {
                if (_StructureInstance.BuildingInstance != null)
                {
                    _StructureInstance.BuildingInstance.ServiceProvidedEvent -= this.OnServiceProvidedEvent;
                    _StructureInstance.BuildingInstance.EventFunctionActivated -= this.OnBuildingModeChanged;
                }
                _StructureInstance.EventNonSerializedContentChanged -= StructureInstanceOnContentChangedEvent;
            }

            if (!PCGameController.gameReloadingOrQuitting)
            {
                UnmarkUpdatePrefabModificators();
            

                if (BuildingManager && BuildingManager.GetState() && BuildingManager.GetState().CreatedStructures)
                {
                    BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampAdded -= OnScavengerCampChanged;
                    BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampRemoved -= OnScavengerCampChanged;
                }

                if (TechTreeManager && TechTreeManager.GetState())
                {
                    TechTreeManager.GetState().Sonar.OnPerkUnlocked -= OnSonarUnlocked;
                }

                GameEventsManager.GetState().TimeoutsController.EventNonSerializedStructureLocationTargetRegistered -= ShowEventBillboard;
                GameEventsManager.GetState().TimeoutsController.EventNonSerializedStructureLocationTargetUnregistered -= HideEventBillboard;
                QuestManager.GetState().LocationController.EventNonSerializedStructureLocationTargetRegistered -= ShowQuestBillboard;
                QuestManager.GetState().LocationController.EventNonSerializedStructureLocationTargetUnregistered -= HideQuestBillboard;
            }

            _StructureInstance = null;
            
            BuildingPriorityView = null;
            NeedsFilterView = null;
            DefaultView = null;
            DepositGroupFilterView = null;

            OnHighlightEnabledEvent = null;
            OnHighlightDisabledEvent = null;
            
            EventConstructionAmbientPlay = null;
            EventScavengeAmbientPlay = null; 
            EventBaseAmbientPlay = null;
            EventAmbientBreak = null;
            EventEmergencyShiftStateChanged = null;
            EventConstructionAmbientFinished = null;

            _DerelictController = null;
            ProductionCycle = null;
            ProductionSubmodule = null;
            
            DelayedEventInstancesForMarkersList = null;
            QuestConditionsForMarkersDictionary = null;
            CurrentActiveFunction = null;
            
            StructuresMarkedToUpdatePrefabModificators.Remove(this);

            base.OnDestroy();
            
            // Objects is cleared after base.OnDestroy, so the base class still sees the objects
            // while it cleans up.
            Objects = null;
        }
        
        #endregion
        
        #region Dimensions

        /// <summary>
        /// Width, length and scale bonus come from the structure; height comes from the view's
        /// content height.
        /// </summary>
        public override int GetWidth()
        {
            return Structure.GetWidth();
        }

        public override int GetLength()
        {
            return Structure.GetLength();
        }

        public override float GetHeight()
        {
            return ContentHeight;
        }

        public override int GetScaleBonus()
        {
            return Structure.ScaleBonus;
        }
        #endregion
    }
}
