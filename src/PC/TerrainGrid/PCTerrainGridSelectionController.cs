/*
 * Keeps the map-selection state and its wiring in one place: scene references, injected managers,
 * core events, and the flags that track build, move and road-deconstruction work. Start subscribes
 * handlers to input, cluster, terrain-grid and tech-tree events, so nothing reacts until Unity has
 * run it. The two flag-mode properties and the BuildingToMove setter each push a change out to
 * listeners or to BuildingManager as soon as it is assigned. Deposits whose required tech is still
 * locked get an information billboard, which is checked again whenever a perk unlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Junkhive.Audio;
using PC.Buildings;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Laws;
using PC.Logistics;
using PC.Onboarding;
using PC.TechTree;
using PC.UI;
using PC.WorldView;
using Sirenix.OdinInspector;
using UnityEngine;
using VM;
using Zenject;
using Debug = UnityEngine.Debug;

namespace PC.TerrainGrid
{
    public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour
    {

        /// <summary>
        /// Get_Main_RTS_Camera reads the camera from this controller, and Start subscribes to its
        /// focus, move, effect and deselect request events, so it must be assigned before Start
        /// runs.
        /// </summary>
        [SerializeField]
        public PCTerrainGridController TerrainGridController;

        [SerializeField]
        private PCWorldObjectController WorldObjectController;

        [SerializeField]
        private PCWorldViewController WorldViewController;

        [SerializeField]
        private PCTerrainGridFogOfWarController TerrainGridFogOfWarController;

        [SerializeField]
        private PCTerrainGridRoadsDrawerController TerrainGridRoadsDrawerController;

        [SerializeField]
        private PCWorldViewConstructor WorldViewConstructor;

        [SerializeField]
        private CapsuleSpawner CapsuleSpawner;

        [SerializeField]
        private PCDepositGroupSelectionController DepositGroupSelectionController;

        [SerializeField]
        private PCPathLinesController PathLinesController;

        [SerializeField]
        private PCHeatmapController HeatmapController;

        [SerializeField]
        private PCClusterController ClusterController;
        
        [SerializeField]
        private PCClusterDivideSelectionController ClusterDivideSelectionController;

        [SerializeField]
        public PCExplorationPointsSelectionController ExplorationPointsSelectionController;

        [SerializeField]
        private PCPathFinding PathFinding;

        [SerializeField]
        private PCDefaults Defaults;

        [SerializeField]
        private PCBuildingManager BuildingManager;

        [SerializeField]
        private PCClusterManager ClusterManager;

        [SerializeField]
        private PCLogisticManager LogisticManager;

        [SerializeField]
        private PCCitizenManager CitizenManager;

        [SerializeField]
        private PCCitizenNeedsDataManager CitizenNeedsDataManager;

        [SerializeField]
        private PCResourceManager ResourceManager;

        [SerializeField]
        public PCTerrainGridManager TerrainGridManager;

        [SerializeField]
        private PCWaterManager WaterManager;

        [SerializeField]
        private PCDepositGroupManager DepositGroupManager;

        /// <summary>
        /// Start turns off nesting on this tooltip.
        /// </summary>
        [SerializeField]
        public PCUIDescriptiveFixedTooltip StructureTooltip;
        
        [SerializeField]
        public VMDescriptiveTooltipContent OneLinerTooltipContent;

        [SerializeField]
        public VMDescriptiveTooltipContent UniversalTooltipContent;
        
        /// <summary>
        /// Not serialized, so it stays null until assigned at runtime;
        /// SelectCurrentHighlightedViewBase does nothing while it is unset.
        /// </summary>
        [NonSerialized]
        public PCUIController UIController;

        [NonSerialized] public PCUIBuildingDetailsView BuildingDetailsView;
        public Tuple<PCBuilding, PCBuildingInstance> UpgradeBuildingWithRangeToVisualizeWithBaseInstance;

        [Inject]
        private PCResourceSet.Factory ResourceSetFactory;

        [Inject]
        private PCTechTreeManager TechTreeManager;

        [Inject]
        private PCLawManager LawManager;

        [Inject]
        private PCTerrainGridSelectionManager GridSelectionManager;

        [Inject]
        private PCOnboardingSequenceManager OnboardingSequenceManager;

        [HideInInspector]
        public Action BuildingCanceled;
        
        public string targetsTag;

        public PCUIBillboard ActiveDraggingBillboard;

        /// <summary>
        /// True only when a billboard is referenced and that billboard reports an ongoing drag; a
        /// null reference means no drag.
        /// </summary>
        public bool IsActiveDraggingBillboard()
        {
            return ActiveDraggingBillboard != null && ActiveDraggingBillboard.IsDuringDrag();
        }

        public LayerMask BillboardLayerMask;

        public event Action<PCBaseCapsule> EventCapsuleSelected;
        public event Action EventCapsuleDeselected;
        public event Action<PCMovingBuildingInstance> EventMovingBuildingInstanceSelected;
        public event Action<PCPierTransportInstance> EventPierTransportInstanceSelected;
        public event Action EventPierTransportInstanceDeselected;
        public event Action EventMovingBuildingInstanceDeselected;
        public event Action EventTransformDeselected;
        
        public event Action RoadDeconstructionModeCanceled;
        
        private bool DoRefreshHoverUI;
        private bool DoRefreshCurrentSelection;
        
        [HideInInspector] public event Action<PCStructureInstance> StructureSelectedEvent;
        [HideInInspector] public event Action<PCStructureInstance> EventRefreshStructureDetailsView;
        [HideInInspector] public event Action<PCStructureInstance> StructureDeselectedEvent;
                                         
        [HideInInspector] public event Action BackgroundClickAction;
        
        public Transform TransformReadyToSelect;
        public PCWorldViewBase SelectedViewBase;
        public Transform SelectedTransform;
        
        private float ReadyToDeselectSelectedTransformTimeStamp;
        private bool ReadyToDeselectSelectedTransform;

        public RTS_Camera Get_Main_RTS_Camera => TerrainGridController.Get_Main_RTS_Camera;      
        public PCTerrainGridTile SelectedTile;
        private bool PrevDeleteKeyState;
        private bool PrevLeftControlState;
        private bool PrevRightControlState;
        private float ShowTooltipForBuildingCounter;
        private bool ShowTooltipForBuilding;
        private bool TooltipForBuildingShowed;

        [Inject(Id = "CoreEventBuildingConstructionStarted")]
        private PCCoreEventIBuildableArchetypeParameter CoreEventBuildingConstructionStarted;        
        
        [Inject(Id = "CoreEventExplorationDestinationSet")]
        private VMEventVoid CoreEventExplorationDestinationSet;
        
        [Inject(Id = "CoreEventBuildingHoverStarted")] 
        private VMEventVoid CoreEventBuildingHoverStarted;

        [Inject(Id = "CoreEventBuildingHoverStopped")] 
        private VMEventVoid CoreEventBuildingHoverStopped;
        
        [Inject(Id = "CoreEventRoadConstructionDragStarted")] 
        private VMEventVoid CoreEventRoadConstructionDragStarted;
        
        [Inject(Id = "CoreEventRoadWaterConstructionDragStarted")] 
        private VMEventVoid CoreEventRoadWaterConstructionDragStarted;
        
        [Inject(Id = "CoreEventRoadDeconstructionStarted")]
        private VMEventVoid CoreEventRoadDeconstructionStarted;
        
        [Inject(Id = "CoreEventScavengingStartFailed")]
        private VMEventVoid CoreEventScavengingStartFailed;
        
        [Inject(Id="CoreEventStructureSelected")] 
        private PCCoreEventIBuildableArchetypeParameter CoreEventStructureSelected;
        
        [Inject(Id = "CoreEventStructureInstanceSelected")]
        private PCCoreEventStructureParameter CoreEventStructureInstanceSelected;

        [Inject(Id = "CoreEventTriedToPlaceBuildingOnUnavailableTile")]
        private VMEventVoid CoreEventTriedToPlaceBuildingOnUnavailableTile;
        
        public Transform CurrentHighlightedTransform;
        public PCWorldViewBase CurrentHighlightedViewBase;

        private PCTerrainGridTile CurrentHighlightedTileWithObject;

        public PCTerrainGridTile TargetTile;

        /// <summary>
        /// Starts as true, so billboard interaction is enabled until something turns it off.
        /// </summary>
        public bool CanInteractWithBillboards = true;
        /// <summary>
        /// A one-way latch here: MarkToClearInteractionPixelsForAllSections only ever sets it to
        /// true.
        /// </summary>
        private bool DoClearInteractionPixelsForAllSections;
        private bool IsRoadDeconstructionReadyToPerform;
        private bool IsRoadDeconstructionPathStarted;
        private float ReadyToCancelRoadDeconstructionTimeStamp;
        private bool ReadyToCancelRoadDeconstruction;
        private PCTerrainGridTile RoadDeconstructionStartTile;
        private PCTerrainGridTile LastRoadDeconstructionTile;
        private bool IsObjectReadyToBuild;
        private bool IsObjectToBuildPathStarted;
        private float ReadyToCancelBuildingTimeStamp;
        private bool ReadyToCancelBuilding;
        private bool ReadyToRotateBuilding;

        [HideInInspector]
        public int ObjectToBuildScaleBonus;
        [HideInInspector]
        public float ObjectToBuildVisualScaleBonus;

        private PCTerrainGridTile NearBestTileForObjectToBuild;
        private PCTerrainGridTile LastStructureToBuildTile;
        private PCTerrainGridTile LastTileErrorForWhichErrorMsgWasPresented;
        private PCTerrainGridTile DoNotShowBuildErrorMessagesForThisTile;
        private PCTerrainGridTile LastCheckedTile;
        private PCTerrainGridTile StructureBuildingStartTile;
        private PCTerrainGridTile PrevTileUnderCursor;
        private EBuildingShapeType BuildingShapeType;
        /// <summary>
        /// Stays null until Start creates it through ResourceSetFactory.
        /// </summary>
        private PCResourceSet MaterialsForNewBuilds;
        private bool AllowBuildNow;

        private Vector3 CursorGroundPosition;

        private IBuildableArchetype PreviousArchetype;

        /// <summary>
        /// Backing fields for ClusterFlagMode and ExplorationFlagMode. Write through the properties
        /// so that the change events and the deselect still fire.
        /// </summary>
        private bool _ClusterFlagMode;
        public event Action EventClusterFlagModeChanged;
        
        
        private bool _ExplorationFlagMode;
        public event Action EventExplorationFlagModeChanged;
        
        
        /// <summary>
        /// Assigning the current value again does nothing. A real change first raises
        /// EventClusterFlagModeChanged and then, only when the mode turns on, calls
        /// DeselectCurrent. Example: false→true fires the event and then deselects; true→false only
        /// fires the event.
        /// </summary>
        public bool ClusterFlagMode
        {
            get => _ClusterFlagMode;
            set
            {
                if (_ClusterFlagMode != value)
                {
                    _ClusterFlagMode = value;

                    EventClusterFlagModeChanged?.Invoke();

                    if (_ClusterFlagMode)
                    {
                        DeselectCurrent();
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as ClusterFlagMode: nothing happens on an unchanged value, the change event
        /// fires before anything else, and only switching on clears the current selection.
        /// </summary>
        public bool ExplorationFlagMode
        {
            get => _ExplorationFlagMode;
            set
            {
                if (_ExplorationFlagMode != value)
                {
                    _ExplorationFlagMode = value;

                    EventExplorationFlagModeChanged?.Invoke();

                    if (_ExplorationFlagMode)
                    {
                        DeselectCurrent();
                    }
                }
            }
        }

        /// <summary>
        /// Goes through the property rather than the backing field, so the change event and the
        /// deselect on enable still happen.
        /// </summary>
        private void ToggleExplorationFlagMode()
        {
            ExplorationFlagMode = !ExplorationFlagMode;
        }


        /// <summary>
        /// Every subscription is made here rather than in Awake, so handlers only start receiving
        /// events after the first frame's Start.
        /// </summary>
        private void Start()
        {
            // Both handlers are attached to the same submit event, and a multicast delegate calls
            // them in the order they were added. That means the highlighted object is selected
            // before HandleUISubmitButtonDown runs.
            InputManager.UISubmitButtonDown += SelectCurrentHighlightedViewBase;
            InputManager.UISubmitButtonDown += HandleUISubmitButtonDown;
            InputManager.EventUICancelLongPress += DeselectCurrentHighlightedViewBase;
            InputManager.RotateBuildingButtonDown += OnRotateBuildingButtonDown;
            
            // The resource set for new builds is created here, so any code that reads
            // MaterialsForNewBuilds before Start sees null.
            MaterialsForNewBuilds = ResourceSetFactory.Create();

            
            // Reading Value resolves the lazily injected deposit-group view at this point, so it
            // is built before it registers itself with its controllers.
            ViewDepositGroup.Value.RegisterToControllers();
            
            // Cluster creation, cluster removal and range changes all go to one handler, so each
            // of these events triggers the same refresh.
            ClusterManager.GetState().EventClusterCreated += OnTilesInClusterRangeChanged;
            
            ClusterManager.GetState().EventClusterRemoved += OnTilesInClusterRangeChanged;
            
            ClusterManager.GetState().EventNonSerializedTilesInClusterRangeChanged += OnTilesInClusterRangeChanged;

            TerrainGridController.EventBuildingMoveRequested += StartMovingBuildingMode;

            TerrainGridController.EventSpecialVisibilityActivate += ChangeSpecialVisibility;

            TerrainGridController.EventStructureAddEffectRequested += AddEffectToStructure;

            TerrainGridController.EventStructureRemoveEffectRequested += RemoveEffectFromStructure;

            TerrainGridController.EventStructureFocusRequested += FocusCameraOnStructure;
            
            TerrainGridController.EventDeselectCurrentRequested += DeselectCurrent;

            TerrainGridController.EventTransformFocusRequested += FocusCameraOnTransform;

            TerrainGridController.EventMovingBuildingInstanceFocusRequested += FocusCameraOnMovingBuildingInstance;

            TerrainGridController.EventSelectedClusterFocusRequested += FocusCameraOnSelectedCluster;

            TerrainGridController.EventCitizenFocusRequested += FocusCameraOnCitizen;
            
            TerrainGridController.EventExplorationPointFocusRequested += FocusCameraOnExplorationPoint;
            
            // Each unlocked perk triggers a check of the locked-deposit billboard on the current
            // selection.
            TechTreeManager.GetState().EventPerkUnlocked += RefreshSelectedDepositLockedByTechBillboard;

            StructureTooltip.TooltipIsNestable = false;
        }

        /// <summary>
        /// Sets the highlighted transform as the selection through SetSelectedTransform, but only
        /// when a UI controller is present.
        /// </summary>
        private void SelectCurrentHighlightedViewBase()
        {
            CurrentHighlightedTransform.IfIs<Transform>(highlightedTransform =>
            {
                if (UIController)
                {
                    SetSelectedTransform(highlightedTransform);             
                }
            });
        }

        /// <summary>
        /// Bound to the long-press cancel input. It clears the whole current selection, not just
        /// the highlight.
        /// </summary>
        private void DeselectCurrentHighlightedViewBase()
        {
            DeselectCurrent();
        }


        /// <summary>
        /// True only when there is a current selection, its tile exists and holds content, and the
        /// selection is neither a citizen nor a decoration. GetCurrentSelectedTile is called twice,
        /// so both calls must return the same tile.
        /// </summary>
        public bool IsBuildingActivitySelectedObject => GetCurrentSelection(true) && GetCurrentSelectedTile() != null && GetCurrentSelectedTile().Content != null && !IsCitizenSelected(out IVisibleCitizen _) && !IsDecorationSelected(out IVisibleDecoration _);
        
        /// <summary>
        /// Only this class can write the rotation index; other code can only read it.
        /// </summary>
        public int ObjectToBuildRotationIndex { get; private set; }

        /// <summary>
        /// Uses the last tile a structure was placed toward. While none has been recorded, it falls
        /// back to TargetTile.
        /// </summary>
        public PCTerrainGridTile GetCenterTileForStructureToBuild()
        {
            return LastStructureToBuildTile == null ? TargetTile : LastStructureToBuildTile;
        }

        /// <summary>
        /// Uses the transform position of the last entry in ObjectToBuildList. When the list has no
        /// entries, it uses the centre of TargetTile instead.
        /// </summary>
        public Vector3 GetCenterPositionForStructureToBuild() => ObjectToBuildList.LastOrDefault()?.ObjectTransform.position ?? TargetTile.CenterPosition;
        
        public IReadOnlyList<ObjectToBuildData> GetObjectToBuildList => ObjectToBuildList;


        /// <summary>
        /// Idempotent: repeated calls leave the latch set and never clear it.
        /// </summary>
        public void MarkToClearInteractionPixelsForAllSections()
        {
            if (!DoClearInteractionPixelsForAllSections)
            {
                DoClearInteractionPixelsForAllSections = true;
            }
        }

        private void MarkToRefreshClustersAvailableToDisplayByColorIndexDuringBuilding()
        {
        }


        /// <summary>
        /// Reads the flag straight from LogisticManager, so it has no state of its own.
        /// </summary>
        public bool RoadDeconstructionMode => LogisticManager.IsRoadDeconstructionModeEnabled;

        /// <summary>
        /// Returns the AllowBuildNow value as last stored, without checking anything again.
        /// </summary>
        public bool IsAllowedToBuildNow()
        {
            return AllowBuildNow;
        }

        [NonSerialized] private IPCMovableBuilding _BuildingToMove;
        /// <summary>
        /// The setter does not compare with the old value, so assigning the same building again
        /// reruns SetObjectToBuild. Null clears BuildingManager.ChosenBuildingToBuild. A building
        /// first becomes the chosen building and then becomes the object to build, using its
        /// prefab, footprint and primitive colour. For example, a 2×3 building passes width 2 and
        /// length 3, with the final argument set to true.
        /// </summary>
        public IPCMovableBuilding BuildingToMove
        {
            get => _BuildingToMove;
            set
            {
                _BuildingToMove = value;
                if (_BuildingToMove == null)
                {
                    BuildingManager.ChosenBuildingToBuild = null;
                }
                else
                {
                    PCBuilding building = _BuildingToMove.Building;
                    BuildingManager.ChosenBuildingToBuild = building;
                    SetObjectToBuild(building.GetPrefab(), building.GetWidth(), building.GetLength(), building.GetPrimitiveColor(), true);
                }
            }
        }



        /// <summary>
        /// Returns the cached ground point under the cursor. CheckForLazyInitialization reads the
        /// same field.
        /// </summary>
        public Vector3 GetCursorGroundPosition() => CursorGroundPosition;

        public PCTerrainGridSelectionStatusCollection StatusCollection { get; private set; }

        [Inject]
        public PCBillboardDefaultsAsset BillboardDefaults;
        
        [Inject] 
        private PCInput.IInputManager InputManager;

        [Inject] 
        private IGameManager GameManager;

        [Inject] 
        private ITimeManager TimeManager;
        
        [Inject]
        private VMSerializableScriptableObject.VMGenericFactory GenericFactory;

        /// <summary>
        /// Each view is resolved by its EViewType id the first time Value is read, not when this
        /// controller is injected.
        /// </summary>
        [Inject(Id = EViewType.DepositGroup)]
        private LazyInject<IView> ViewDepositGroup;

        [Inject(Id = EViewType.BuildingPriority)]
        private LazyInject<IView> BuildingPriorityView;
        
        [Inject(Id = EViewType.NeedsFilter)]
        private LazyInject<IView> NeedsFilterView;

        [Inject]
        private LazyInject<PCUICitizenView> CitizenView;
        
        public float DoubleClickDelay => _DoubleClickDelay;
        
        public float LastLeftMouseClickTimeStamp { get; private set; }
        public float WaitHoldClickDelay => _WaitHoldClickDelay;
        public float HoldClickDelay => _HoldClickDelay;

        /// <summary>
        /// Passes the input manager's current mouse axis through without changing it.
        /// </summary>
        private Vector2 MouseAxis => InputManager.MouseAxis;

        /// <summary>
        /// Uses the safe tile lookup and checks the result for null, so a cursor off the grid does
        /// nothing. A structure found there is initialised only while it still reports
        /// RequiredLazyInitialization.
        /// </summary>
        private void CheckForLazyInitialization()
        {
            PCTerrainGridTile tile = TerrainGridController.GetSafeTileAtPos(CursorGroundPosition);
            if (tile != null && tile.TryGetStructure(out PCStructureInstance structure) && structure.RequiredLazyInitialization)
            {
                structure.LazyInitialization();
            }
        }

        /// <summary>
        /// Looks up the tile under the camera's target transform. This uses GetTileAtPos rather
        /// than the safe lookup.
        /// </summary>
        public PCTerrainGridTile GetCameraTargetTile()
        {
            return TerrainGridController.GetTileAtPos(Get_Main_RTS_Camera.TargetTransform.position);
        }

        /// <summary>
        /// Returns early when the view has no deposit instance or the deposit needs no tech. The
        /// billboard is added only when not every required perk is unlocked. For example, a deposit
        /// that needs perks A and B, with only A unlocked, gets the locked icon.
        /// </summary>
        private void AddBillboardToViewBaseIfItsDepositWithLockedTech(PCWorldViewBase viewBase)
        {
            PCResourceDepositInstance depositInstance = viewBase.GetStructureDepositInstance(false);
            if (!depositInstance || !depositInstance.ResourceDeposit.Asset.Data.RequiredTech.Any())
            {
                return;
            }

            if (!TechTreeManager.ArePerksFromListUnlocked(depositInstance.ResourceDeposit.Asset.Data.RequiredTech))
            {
                viewBase.Billboards.AddOrRefreshBillboard(EBillboardType.Information, null, TerrainGridManager.BillboardIconsCollection.DepositLockedForScavengeIcon, Color.white, 1f, false, false, false, null, "", false, EBillboardBackgroundStyle.NoDefaultBgNoOutline, ERootBillboardFillerStyle.NoFiller, null, 1f, null);
            }
        }

        /// <summary>
        /// Acts only when a view is selected and its deposit lists the unlocked perk's ID. It
        /// removes the locked icon and adds it back only if some required perk is still locked. For
        /// example, with A and B required, unlocking A removes the icon and adds it back, and
        /// unlocking B later removes it for good.
        /// </summary>
        private void RefreshSelectedDepositLockedByTechBillboard(PCTechTreePerk unlockedPerk)
        {
            if (!SelectedViewBase)
            {
                return;
            }

            PCResourceDepositInstance depositInstance = SelectedViewBase.GetStructureDepositInstance(false);
            if (!depositInstance || !depositInstance.ResourceDeposit.Asset.Data.RequiredTech.Contains(unlockedPerk.Asset.Data.ID))
            {
                return;
            }

            SelectedViewBase.Billboards.RemoveBillboard(EBillboardType.Information, TerrainGridManager.BillboardIconsCollection.DepositLockedForScavengeIcon);

            if (!TechTreeManager.ArePerksFromListUnlocked(depositInstance.ResourceDeposit.Asset.Data.RequiredTech))
            {
                SelectedViewBase.Billboards.AddOrRefreshBillboard(EBillboardType.Information, null, TerrainGridManager.BillboardIconsCollection.DepositLockedForScavengeIcon, Color.white, 1f, false, false, false, null, "", false, EBillboardBackgroundStyle.NoDefaultBgNoOutline, ERootBillboardFillerStyle.NoFiller, null, 1f, null);
            }
        }

        /// <summary>
        /// True only while a UI controller exists, an onboarding window is active, and the current
        /// onboarding sequence exists and has LockCamera set.
        /// </summary>
        private bool IsOnboardingBlockCameraMove() => UIController && UIController.OnboardingWindowActive() && OnboardingSequenceManager.GetState().CurrentSequence && OnboardingSequenceManager.GetState().CurrentSequence.LockCamera;

    }
}
