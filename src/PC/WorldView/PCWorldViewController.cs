/*
 * Drives how the world is shown on screen. It reacts to game-manager lifecycle events to build
 * flags, cluster-wall visuals and camera state. Each frame, through OnLateUpdate (which another
 * component must call), it turns the sun, feeds time to shaders and advances every created
 * structure view and billboard flag. It owns per-prefab pools that structure views hand their
 * visual objects and effects back into, plus a pool of deposit-group flags. It also assembles
 * structure tooltip text from building, workforce, citizen-status and structure-state data. A
 * comeback-camera billboard remembers a far-away view spot so the player can click back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using PC.Buildings;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Extensions;
using PC.Logistics;
using PC.TerrainGrid;
using PC.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.VFX;
using VM;
using Zenject;

namespace PC.WorldView
{
    /// <summary>
    /// Serialized components are wired in the inspector and managers arrive through Zenject
    /// injection. Awake subscribes to events on both at once, so all of them must be set before it
    /// runs.
    /// </summary>
    public class PCWorldViewController : SerializedMonoBehaviour
    {
        /// <summary>
        /// Interaction level of a mesh. GetBlueValueByInteractionState turns it into the blue
        /// channel of a shader color: Default stays at 0 and the other two fall in ranges that do
        /// not overlap.
        /// </summary>
        public enum EInteractionState
        {
            Default = 0,
            Highlighted,
            Selected
        }

        /// <summary>
        /// Picks which TerrainGridManager state color GetNewColorForBuildingMesh starts from.
        /// Default, and any value not listed there, uses the default state view color.
        /// </summary>
        public enum EBuildingState
        {
            Default = 0,
            Construction,
            Warning,
            HighlightedByRange
        }

        #region Serialized Fields

        [SerializeField]
        PCTerrainGridController TerrainGridController;

        [SerializeField]
        public PCTerrainGridSelectionController TerrainGridSelectionController;

        [SerializeField]
        PCDepositGroupSelectionController DepositGroupSelectionController;

        [SerializeField]
        PCExplorationPointsSelectionController ExplorationPointsSelection;

        [SerializeField]
        PCTerrainGridFogOfWarController TerrainGridFogOfWarController;

        [SerializeField]
        PCStructureInstanceLazyInitializationController StructureInstanceLazyInitializationController;

        [SerializeField]
        public PCHeatmapController HeatmapController;

        [SerializeField] PCWorldObjectController WorldObjectController;

        [SerializeField] global::PCWorldViewConstructor WorldViewConstructor;

        [SerializeField, Inject] PCTerrainGridManager TerrainGridManager;
        [Inject] private IGameManager GameManager;
        [SerializeField, Inject] PCBuildingManager BuildingManager;
        [SerializeField] PCDepositGroupManager DepositGroupManager;
        [Inject] public PCStructureStatesDataManager StatesDataManager;
        [Inject] PCCitizenManager CitizenManager;
        [Inject] PCCitizenNeedsDataManager CitizenNeedsDataManager;
        [Inject] PCClusterManager ClusterManager;
        [Inject] PCPointOfInterestManager PointOfInterestManager;
        [Inject] PCExploreRequestsManager ExploreRequestsManager;

        [Inject] PCWorldViewStructure.Factory WorldViewStructureFactory;
        [Inject] PCBillboardLabel.Factory BillboardLabelFactory;

        /// <summary>
        /// Each view is resolved on first .Value access. OnGameReadyToPlay hooks the show and hide
        /// events of the clusters view, and other methods call IsActiveView to match their visuals
        /// to the view currently shown.
        /// </summary>
        [Inject(Id = EViewType.Default)]
        public LazyInject<IView> DefaultView;

        [Inject(Id = EViewType.NeedsFilter)]
        public LazyInject<IView> NeedsFilterView;

        [Inject(Id = EViewType.Clusters)]
        public LazyInject<IView> ClustersFilterView;

        [Inject]
        VMSerializableScriptableObject.VMGenericFactory GenericFactory;

        /// <summary>
        /// Prefabs that BillboardLabelFactory clones for deposit-group flags and exploration flags.
        /// The placement previews and the placed flags are both cloned from these.
        /// </summary>
        public PCBillboardLabel DepositGroupFlagBillboardLabelPrefab;
        public PCBillboardLabel ExploreFlagBillboardLabelPrefab;

        #endregion

        #region Serialized fields

        /// <summary>
        /// Created from the injected factory in Awake and initialized with this controller.
        /// OnLateUpdate calls its Update without a null check, and OnDestroy disposes it.
        /// </summary>
        public PCWorldViewRangesHighlightController RangesHighlightController;
        [Inject]
        PCWorldViewRangesHighlightController.Factory RangesHighlightControllerFactory;

        /// <summary>
        /// Preview flags that follow the targeted tile while a deposit group or exploration point
        /// is being placed. They are created on first need and afterwards only hidden and shown
        /// again.
        /// </summary>
        public PCBillboardLabel NewDepositGroupFlag;
        public PCBillboardLabel NewExplorationPointFlag;

        #endregion

        #region 'Get' properties

        /// <summary>
        /// Found by a scene search on first access, and searched for again whenever the cached
        /// light has been destroyed, because Unity's null check treats a destroyed object as false.
        /// Returns null when the scene has no sun; OnLateUpdate checks for that.
        /// </summary>
        public PCSunLight SunLight
        {
            get
            {
                if (!_SunLight)
                {
                    _SunLight = FindObjectOfType<PCSunLight>();
                }

                return _SunLight;
            }
        }

        /// <summary>
        /// Tile-grid size from TerrainGridManager. The comeback-camera logic scales its distance
        /// thresholds by this value.
        /// </summary>
        public int TerrainSize
        {
            get { return TerrainGridManager.TerrainSize; }
        }

        public int UnitsPerTile
        {
            get { return TerrainGridManager.UnitsPerTile; }
        }

        #endregion

        #region Visual Data

        /// <summary>
        /// Pooled visual for one cluster wall: the instantiated object, its collider and all child
        /// renderers, inactive ones included. These are looked up once when the object is
        /// instantiated, so reusing it needs no further component lookups.
        /// </summary>
        [Serializable]
        [JsonIgnoreSerialization]
        public class ClusterWallVisualObjectData
        {
            public PCClusterWall HandledClusterWall;
            public GameObject VisualObject;
            public Collider Collider;
            public List<Renderer> Renderers;
        }

        #endregion

        #region Fields

        public const bool ChangeMaterialEmmissionEnabled = true;

        /// <summary>
        /// Static frame step for billboard motion, written by Update. While the game is paused it
        /// keeps its previous value.
        /// </summary>
        public static float BillboardsUpdateDeltaTime;

        /// <summary>
        /// Per-prefab lists of visual objects handed back by ReturnObjectToPool;
        /// OnTryShowLazyStructureInWorld searches them by position. OnApplicationQuit sets this to
        /// null, and from then on returned objects are destroyed immediately.
        /// </summary>
        [NonSerialized]
        public Dictionary<GameObject, List<PCWorldViewBase.ObjectData>> PrefabToWorldViewObjectDataListPool = new Dictionary<GameObject, List<PCWorldViewBase.ObjectData>>();
        
        /// <summary>
        /// Objects returned with withDeactivate set to false. They stay active until the end of the
        /// next OnLateUpdate. An object reactivated for a lazy structure is taken out of this list
        /// first, so it is not switched off.
        /// </summary>
        [NonSerialized]
        public List<GameObject> ObjectsToDeactivate = new List<GameObject>();

        /// <summary>
        /// Per-prefab effect pool filled by ReturnEffectToPool. It is set to null on quit, the same
        /// as the object pool.
        /// </summary>
        [NonSerialized]
        public Dictionary<GameObject, List<PCWorldViewBase.EffectsData>> PrefabToWorldViewEffectsDataListPool = new Dictionary<GameObject, List<PCWorldViewBase.EffectsData>>();

        [NonSerialized]
        public List<PCWorldViewBase.EffectsData> WorldViewEffectsWaitingToFinishList = new List<PCWorldViewBase.EffectsData>();

        /// <summary>
        /// One flag per live exploration point, keyed by the point. An entry is added when the
        /// point is registered and removed when the point raises EventDestroyed.
        /// </summary>
        public Dictionary<PCLogisticExplorationPoint, PCBillboardLabel> ActiveExplorationFlags = new Dictionary<PCLogisticExplorationPoint, PCBillboardLabel>();

        /// <summary>
        /// Placed deposit-group flags keyed by their group. Only selectable groups get an entry.
        /// </summary>
        [NonSerialized]
        public Dictionary<IDepositGroup, PCBillboardLabel> ActiveDepositGroupFlags = new Dictionary<IDepositGroup, PCBillboardLabel>();

        /// <summary>
        /// Inactive deposit-group flags waiting to be reused. GetFlagFromPool first drops entries
        /// that Unity reports as destroyed, then takes the first one.
        /// </summary>
        public List<PCBillboardLabel> DepositGroupFlagsPool = new List<PCBillboardLabel>();
        
        /// <summary>
        /// LeanTween id of the fade running on the comeback billboard, or -1 when there is none.
        /// ScheduleRemoveCameraLastViewTargetBillboard checks it so it never starts a second fade.
        /// </summary>
        int CameraLastViewTargetBillboard_LTID = -1;

        /// <summary>
        /// Inactive wall visuals ready to be reused by CreateVisualWall; they are taken from the
        /// front and added at the back.
        /// </summary>
        [NonSerialized]
        public List<ClusterWallVisualObjectData> VisualWallBetweenTilesObjectsPool = new List<ClusterWallVisualObjectData>();

        /// <summary>
        /// Walls currently shown, mapped to their visuals. CreateVisualWall uses Add, so each wall
        /// can appear here only once.
        /// </summary>
        [NonSerialized]
        public Dictionary<PCClusterWall, ClusterWallVisualObjectData> ClusterWallToVisualWallBetweenTilesObjects = new Dictionary<PCClusterWall, ClusterWallVisualObjectData>();

        public Color NoResourceRoadColor = new Color(1, 0, 0, 0.5f);

        public Transform ResourcesContainer;

        public Transform LogisticRoadsContainer;

        public Transform ConstructionsContainer;

        public Transform BuildingsContainer;

        public Transform EffectsContainer;

        private PCSunLight _SunLight;

        public Light MoonLight;

        /// <summary>
        /// Last state requested through the highlight-all event, kept so other code can query it.
        /// The highlight itself is applied only to the structures found at the moment of the
        /// request.
        /// </summary>
        public bool AllResourcesShouldBeHighlighted { get; private set; }

        public bool AllDerelictsShouldBeHighlighted { get; private set; }

        /// <summary>
        /// Cached translations. An empty string means the label has not been fetched yet, so
        /// GetWorkersLabel and GetNightShiftLabel translate on first use.
        /// </summary>
        private string WorkersLabel = "";

        private string NightShiftLabel = "";

        /// <summary>
        /// One-frame request flags. The Mark methods set them, and OnLateUpdate clears them right
        /// after the structure-view pass, so a request made before that pass is set for every view
        /// in it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool DoRefreshAllStructuresBillboards { get; private set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool DoRefreshAllBuildingsAndRoadsBillboards { get; private set; }

        #endregion

        /// <summary>
        /// Icon of the comeback billboard. The same sprite is the key used to remove that
        /// billboard.
        /// </summary>
        public Sprite CameraLastViewTargetIconSprite;

        /// <summary>
        /// Comeback-camera state. The billboard set lives on CameraLastViewTargetTransform, the
        /// remembered view spot. CameraNewViewTargetTransform is what the camera is told to follow
        /// when the player comes back. Both transforms are created in
        /// InitializeCameraLastViewTargetBillboard.
        /// </summary>
        private PCBillboards CameraLastViewTargetBillboard;
        private PCBillboardData CameraLastViewTargetBillboardData;
        public PCBillboardData ComebackCameraBillboard => CameraLastViewTargetBillboardData;
        private Transform CameraLastViewTargetTransform;
        private Transform CameraNewViewTargetTransform;
        /// <summary>
        /// Cached main-island point. IsMainIslandPosition marks the cache as filled, and nothing in
        /// this class resets it.
        /// </summary>
        private Vector3 MainIslandPosition;
        private bool IsMainIslandPosition;

        public VisualEffect ExplorationFlare;
        public ParticleSystem ScavengeFinishedVFX;

        #region Awake

        /// <summary>
        /// Subscriptions that do not depend on the game's state are made first. If the game is not
        /// ready yet, the load and ready handlers wait for GameManager events; the load handler is
        /// only hooked when loading from a save. If the game is already ready, the handlers run
        /// now, OnGameLoaded first.
        /// </summary>
        void Awake()
        {
            StructureInstanceLazyInitializationController.EventTryShowLazyStructureInWorld += OnTryShowLazyStructureInWorld;

            // The ranges controller must exist before OnLateUpdate runs, because that method calls
            // its Update directly.
            RangesHighlightController = RangesHighlightControllerFactory.Create();
            RangesHighlightController.Initialize(this, TerrainGridController, WorldViewConstructor);

            // Walls created or removed later are mirrored through these events. Walls that already
            // exist are built in OnGameReadyToPlay.
            ClusterManager.GetState().EventNonSerializedClusterWallCreated += CreateVisualWall;
            ClusterManager.GetState().EventNonSerializedClusterWallRemoved += RemoveVisualWall;

            PointOfInterestManager.EventPointOfInterestFound += OnPointOfInterestFound;

            TerrainGridController.EventExplorationFlareRequested += PlayFlareFX;

            WorldObjectController.EventSetHighlightAllResources += SetHighlightAllResources;
            WorldObjectController.EventSetHighlightAllDerelicts += SetHighlightAllDerelicts;
            
            if (!GameManager.IsGameReadyToPlay())
            {
                if (GameManager.IsGameLoadingFromSave())
                {
                    GameManager.EventGameLoaded += OnGameLoaded;
                }

                GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
            }
            else
            {
                if (GameManager.IsGameLoadingFromSave())
                {
                    OnGameLoaded();
                }

                OnGameReadyToPlay();
            }
        }

        #endregion

        #region OnDestroy

        /// <summary>
        /// Unhooks from managers and controllers that may outlive this object, then drops
        /// references and pools. The TerrainGridController and WorldObjectController checks are
        /// there because a destroyed Unity object compares as null.
        /// </summary>
        void OnDestroy()
        {
            RangesHighlightController.Dispose();

            StructureInstanceLazyInitializationController.EventTryShowLazyStructureInWorld -= OnTryShowLazyStructureInWorld;

            // Removing a handler that was never added does nothing on a C# event, so these lines
            // are correct whichever path Awake took.
            GameManager.EventGameLoaded -= OnGameLoaded;
            GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
            GameManager.EventBeforeGameSaved -= OnBeforeGameSaved;

            PointOfInterestManager.EventPointOfInterestFound -= OnPointOfInterestFound;

            if (TerrainGridController)
            {
                TerrainGridController.EventExplorationFlareRequested -= PlayFlareFX;
            }

            if (WorldObjectController)
            {
                WorldObjectController.EventSetHighlightAllResources -= SetHighlightAllResources;
                WorldObjectController.EventSetHighlightAllDerelicts -= SetHighlightAllDerelicts;
            }

            TerrainGridController = null;
            TerrainGridSelectionController = null;
            DepositGroupSelectionController = null;
            ExplorationPointsSelection = null;
            TerrainGridFogOfWarController = null;
            StructureInstanceLazyInitializationController = null;
            HeatmapController = null;
            WorldObjectController = null;
            WorldViewConstructor = null;
            PrefabToWorldViewEffectsDataListPool = null;
            ObjectsToDeactivate = null;
            PrefabToWorldViewObjectDataListPool = null;
            ActiveExplorationFlags = null;
            ActiveDepositGroupFlags = null;
            DepositGroupFlagsPool = null;
            WorldViewEffectsWaitingToFinishList = null;
        }

        #endregion

        #region HandleGame Events

        /// <summary>
        /// Runs once, because it unsubscribes itself. It builds flags for every deposit group and
        /// exploration point that exists when loading finishes. Selectable groups get a flag; the
        /// others only have their buildings' colliders adjusted. It then restores the camera from
        /// the saved state.
        /// </summary>
        void OnGameLoaded()
        {
            GameManager.EventGameLoaded -= OnGameLoaded;
            
            foreach (var group in DepositGroupManager.Groups)
            {
                OnDepositGroupCreated(group);
            }

            foreach (var point in ExploreRequestsManager.GetExplorePoints())
            {
                OnExplorationPointCreated(point);
            }
            LoadCameraState();
        }

        /// <summary>
        /// Runs when the world is playable. It hooks future deposit-group and exploration-point
        /// changes and the clusters view, creates visuals for existing cluster walls and
        /// repositions every wall. It then builds the comeback-camera billboard before subscribing
        /// to camera target changes.
        /// </summary>
        void OnGameReadyToPlay()
        {
            GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);

            DepositGroupManager.GetState().EventGroupAdded += OnDepositGroupCreated;
            DepositGroupManager.GetState().EventGroupRemoved += OnDepositGroupDisposed;
            ExploreRequestsManager.EventNonSerializedProviderRegistered += OnExplorationPointCreated;
            ClustersFilterView.Value.EventShow += OnClustersFilterViewActivated;
            ClustersFilterView.Value.EventHide += OnClustersFilterViewDeactivated;

            
            // Null wall segments inside a divider are skipped.
            foreach (var divider in ClusterManager.GetState().ClustersDividers)
            {
                foreach (var wall in divider.WallSegments)
                {
                    if (wall == null)
                    {
                        continue;
                    }

                    CreateVisualWall(wall);
                }
            }

            // Removing the handler before adding it keeps a single OnBeforeGameSaved subscription,
            // even if this method runs more than once.
            GameManager.EventBeforeGameSaved -= OnBeforeGameSaved;
            GameManager.EventBeforeGameSaved += OnBeforeGameSaved;

            // Covers every shown wall, including any created through the cluster event before this
            // point, so all of them get their height clamped against the water level.
            foreach (var pair in ClusterWallToVisualWallBetweenTilesObjects)
            {
                var wall = pair.Key;
                var visualData = pair.Value;

                UpdateVisualWallPositions(wall, visualData);
            }

            // Must run before the EventNewTarget subscription, because OnNewCameraTarget writes to
            // CameraLastViewTargetTransform and this call creates it.
            InitializeCameraLastViewTargetBillboard();
            RTS_Camera.Instance.EventNewTarget += OnNewCameraTarget;
            RTS_Camera.Instance.CanUpdateLimits = true;
        }

        /// <summary>
        /// Handler for showing a lazy structure. It returns true after reactivating a pooled visual
        /// object of the structure's prefab that sits at the structure's x and z position. It
        /// returns false for a missing or non-lazy structure, a prefab without a pool list, or an
        /// empty list.
        /// </summary>
        bool OnTryShowLazyStructureInWorld(PCStructureInstance structureInstance)
        {
            if (!structureInstance
                || !structureInstance.RequiredLazyInitialization)
            {
                return false;
            }
            
            var prefab = structureInstance.GetPrefab();
            List<PCWorldViewBase.ObjectData> localObjectsPool;
            if (!prefab
                || !PrefabToWorldViewObjectDataListPool.TryGetValue(prefab, out localObjectsPool)
                || localObjectsPool.Count <= 0)
            {
                return false;
            }

            // Searched from the back. The first entry whose recorded center matches in x and z
            // wins; height is ignored. The entry stays in the pool list.
            for (var i = localObjectsPool.Count - 1; i >= 0; i--)
            {
                var data = localObjectsPool[i];
                if (data.StructureCenterPosition.x.IsAlmostEqual(structureInstance.VisualPosition.x)
                    && data.StructureCenterPosition.z.IsAlmostEqual(structureInstance.VisualPosition.z))
                {
                    data.VisualObject.TrySetActive(true);
                    // Cancels a deactivation deferred by ReturnObjectToPool. Without this, the
                    // next OnLateUpdate would hide the object again.
                    ObjectsToDeactivate.Remove(data.VisualObject);
                    var props = data.VisualObject.GetComponent<PCVisibleObjectPrefabProperties>();
                    // Only fills a preferred structure that is not set yet, so an existing binding
                    // is kept.
                    if (props && props.PreferredStructure == null)
                    {
                        props.SetPreferredStructure(structureInstance);
                    }
                    return true;
                }
            }
            return false;
        }

        void OnBeforeGameSaved()
        {
            SaveCameraState();
        }

        /// <summary>
        /// Writes the camera target's position and rotation, plus the camera's local offset, into
        /// the terrain-grid state. LoadCameraState reads the same three values back before calling
        /// Setup.
        /// </summary>
        void SaveCameraState()
        {
            var camera = RTS_Camera.Instance;
            var state = TerrainGridManager.GetState();
            state.CameraTargetPosition = camera.TargetTransform.position;
            state.CameraTargetRotation = camera.TargetTransform.rotation;
            state.CameraLocalPosition = camera.transform.localPosition;
        }

        void LoadCameraState()
        {
            var camera = RTS_Camera.Instance;
            var state = TerrainGridManager.GetState();
            camera.TargetTransform.position = state.CameraTargetPosition;
            camera.TargetTransform.rotation = state.CameraTargetRotation;
            camera.transform.localPosition = state.CameraLocalPosition;

            camera.Setup();
        }

        #endregion

        #region UnityEvents

        /// <summary>
        /// Computes the billboard step from unscaled time clamped to at most 1/60 s. Above normal
        /// speed the step grows half as fast as the time scale. At time scale 3 with a clamped 1/60
        /// s frame, the factor is (3 − 1) × 0.5 + 1 = 2, giving about 0.033 s. At time scale 0 the
        /// value is left unchanged.
        /// </summary>
        void Update()
        {
            if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
            {
                return;
            }

            var timeScale = Time.timeScale;
            var unscaledDeltaTime = Mathf.Clamp(Time.unscaledDeltaTime, 0.0f, (float)(1f / 60f));
            if (timeScale > 1f)
            {
                //the billboards should move faster but not too fast
                BillboardsUpdateDeltaTime = unscaledDeltaTime * ((timeScale - 1f) * 0.5f + 1f);
            }
            else if (timeScale > 0f)
            {
                BillboardsUpdateDeltaTime = unscaledDeltaTime;
            }
        }

        /// <summary>
        /// Cuts the links between views and their callbacks before Unity tears the scene down. A
        /// view destroyed after this has no destroy callback, cleanup action or tile list left to
        /// use. The loop runs backwards and skips destroyed views.
        /// </summary>
        void OnApplicationQuit()
        {
            var structureViews = WorldViewConstructor.CreatedWorldViews;
            for (var i = structureViews.Count - 1; i >= 0; i--)
            {
                var view = structureViews[i];
                if (!view)
                {
                    continue;
                }

                view.OnDestroyCallbacks = null;
                view.CleanTerrainAction = null;
                view.OccupiedTilesToCleanTerrain = null;

                if (view.ExistStructureInstance)
                {
                    view.Structure.ClearCallbacks();       
                }
            }

            // Watch out -> not a best solution! It's a flag thanks to which rooted pools are being disabled before their clean.
            // If at some point not all data can be cleared from the pools it is possible that another sources will still
            // hold the deposited data. Use with caution and keep an eye on that.
            PrefabToWorldViewObjectDataListPool = null;
            PrefabToWorldViewEffectsDataListPool = null;
        }

        /// <summary>
        /// Not a Unity message, so it only runs when another component calls it each frame. It is
        /// skipped until the game is ready and while the game is disposing. The order is: sun,
        /// shader time, structure views, refresh-flag reset, range highlights, preview and placed
        /// flags, deferred deactivations, then the comeback-camera checks.
        /// </summary>
        public void OnLateUpdate()
        {
            if (!GameManager.IsGameReadyToPlay())
            {
                return;
            }
            if (GameManager.IsGameDisposing())
            {
                return;
            }

            // The sun turns 180 degrees per DayDurationInSeconds. With 600 s and a 0.02 s frame it
            // rotates −0.006 degrees around SunRotationAxis. The light is on only while its up
            // vector points above the horizon, and enabled is written only when that changes.
            if (TerrainGridManager.DayDurationInSeconds > 0.0f && SunLight)
            {
                SunLight.transform.Rotate(TerrainGridManager.SunRotationAxis, -Time.deltaTime * 180.0f / TerrainGridManager.DayDurationInSeconds, Space.World);

                var sunIsUp = SunLight.transform.up.y > 0.0f;
                if (SunLight.enabled != sunIsUp)
                {
                    SunLight.enabled = sunIsUp;
                }
            }

            // Water under the terrain and all time-based materials get the same Time.time through
            // the shared property id, so their animations stay in step. Destroyed sections and
            // materials are skipped.
            if (TerrainGridController)
            {
                foreach (var section in TerrainGridController.TerrainSections)
                {
                    if (section && section.WaterUnderTerrainMaterial)
                    {
                        section.WaterUnderTerrainMaterial.SetFloat(ShaderPropertyIDs.TimeValue, Time.time);
                    }
                }
            }

            var timeBasedMaterials = TerrainGridManager.TimeBasedMaterials;
            foreach (var material in timeBasedMaterials)
            {
                if (material)
                {
                    material.SetFloat(ShaderPropertyIDs.TimeValue, Time.time);
                }
            }

    #region World view objects update

            // Iterated backwards by index, so a view that removes itself from the list during its
            // update does not shift the views still to be visited.
            var structureViews = WorldViewConstructor.CreatedWorldViews;
            for (var i = structureViews.Count - 1; i >= 0; --i)
            {
                structureViews[i].OnLateUpdate();
            }

            if (DoRefreshAllStructuresBillboards)
            {
                DoRefreshAllStructuresBillboards = false;
            }

            if (DoRefreshAllBuildingsAndRoadsBillboards)
            {
                DoRefreshAllBuildingsAndRoadsBillboards = false;
            }

            RangesHighlightController.Update();

            UpdateNewDepositFlag();
            UpdateNewExplorationFlag();

            foreach (var view in ActiveDepositGroupFlags.Values)
            {
                view.OnLateUpdate();
            }

            foreach (var view in ActiveExplorationFlags.Values)
            {
                view.OnLateUpdate();
            }

            // Deactivations deferred by ReturnObjectToPool happen here, after all views have
            // updated. Destroyed objects are skipped and the list is emptied.
            if (ObjectsToDeactivate.Count > 0)
            {
                foreach (var @object in ObjectsToDeactivate)
                {
                    if (@object)
                    {
                        @object.TrySetActive(false);
                    }
                }
                ObjectsToDeactivate.Clear();
            }

            TrySetMainIslandPositionForComebackCamera();
            TryRemoveComebackCameraBillboard();

    #endregion
        }

        #endregion

        #region 'Public' methods

        public void ClearInteractionPixelsForAllSections()
        {
            foreach (var section in TerrainGridController.TerrainSections)
            {
                section.ClearInteractionPixelsForSelection();
            }
        }

        /// <summary>
        /// Called from OnViewStructureDestroyed and does nothing after the application has quit. It
        /// passes the structure only when the view is a structure view that still has an instance.
        /// cleanTerrainAction runs only when CleanArea reports that it cleaned the area.
        /// </summary>
        void TryCleanAreaAction(PCWorldViewBase viewBase, List<PCTerrainGridTile> occupiedTiles, Action cleanTerrainAction, bool cleanTileType = true, bool onlyIfNoActiveObjects = true)
        {
            if (PCGameController.wasApplicationQuit)
            {
                return;
            }

            PCStructureInstance structure = null;
            var view = viewBase as PCWorldViewStructure;
            if (view != null
                && view.ExistStructureInstance)
            {
                structure = view.Structure;
            }

            if (TerrainGridController.CleanArea(viewBase.TerrainGridTile, structure, cleanTileType, onlyIfNoActiveObjects, occupiedTiles))
            {
                if (cleanTerrainAction != null)
                {
                    cleanTerrainAction();
                }
            }
        }

        /// <summary>
        /// Creates a named view through the injected factory; a center tile at global index (12,
        /// 40) gives "new_object [12, 40]". The tiles and cleanup action stored here are what
        /// OnViewStructureDestroyed later passes to TryCleanAreaAction.
        /// </summary>
        public PCWorldViewStructure CreateViewStructure(PCTerrainGridTile centerTile, Vector3 visualPosition, int rotationIndex, 
            Vector2Int slots, Transform parentRoot, PCStructureInstance structureInstance, List<PCTerrainGridTile> occupiedTiles = null, Action cleanTerrainAction = null)
        {
            const string name = "new_object";
            var viewStructure = WorldViewStructureFactory.Create($"{name} [{centerTile.GlobalIndex_X}, {centerTile.GlobalIndex_Y}]");
            viewStructure.Initialize(TerrainGridController, visualPosition, centerTile, rotationIndex, slots, parentRoot, structureInstance);
            viewStructure.OccupiedTilesToCleanTerrain = occupiedTiles;
            viewStructure.CleanTerrainAction = cleanTerrainAction;
            viewStructure.OnDestroyCallbacks += OnViewStructureDestroyed;
            return viewStructure;
        }

        /// <summary>
        /// Cleans the terrain under the view. If that view was the current selection, it is
        /// deselected and then, while the view object still exists, its transform is set as
        /// selected again.
        /// </summary>
        void OnViewStructureDestroyed(PCWorldViewBase viewStructure)
        {
            TryCleanAreaAction(viewStructure, viewStructure.OccupiedTilesToCleanTerrain, viewStructure.CleanTerrainAction, true);

            if (TerrainGridSelectionController 
                && TerrainGridSelectionController.GetCurrentSelection(true) == viewStructure.transform)
            {
                TerrainGridSelectionController.DeselectCurrent();
                if (viewStructure)
                {
                    TerrainGridSelectionController.SetSelectedTransform(viewStructure.transform);
                }
            }
        }

        /// <summary>
        /// Takes the first pooled visual or instantiates a new one under this transform. It places
        /// the visual at the wall center, rotated 90 degrees about Y for vertical walls. The tiles
        /// on both sides of the wall are watched so the wall follows their content changes. Adding
        /// a wall that is already shown makes Add throw.
        /// </summary>
        public void CreateVisualWall(PCClusterWall wall)
        {
            ClusterWallVisualObjectData visualData = null;

            if (VisualWallBetweenTilesObjectsPool.Count > 0)
            {
                visualData = VisualWallBetweenTilesObjectsPool[0];
                VisualWallBetweenTilesObjectsPool.RemoveAt(0);
            }

            if (visualData == null)
            {
                visualData = new ClusterWallVisualObjectData();
                visualData.VisualObject = Instantiate(ClusterManager.VisualWallBetweenTilesPrefab, transform);
                visualData.Collider = visualData.VisualObject.GetComponentInChildren<Collider>();
                visualData.Renderers = visualData.VisualObject.GetComponentsInChildren<Renderer>(true).ToList();
            }
            else
            {
                visualData.VisualObject.SetParent(transform);
            }


            visualData.HandledClusterWall = wall;

            visualData.VisualObject.transform.position = wall.CenterPosition;
            visualData.VisualObject.transform.rotation = Quaternion.Euler(0, (wall.IsVertical() ? 90 : 0), 0);
            visualData.VisualObject.TrySetActive(true);

            // Uses the view state at creation time. Later view switches reach the wall through
            // OnClustersFilterViewActivated and OnClustersFilterViewDeactivated.
            SetClusterVisibility(visualData, ClustersFilterView.Value.IsActiveView());

            wall.OppositeTiles.LeftOrBottomTile.EventContentChanged += OnTileContentChanged;
            wall.OppositeTiles.RightOrTopTile.EventContentChanged += OnTileContentChanged;

            ClusterWallToVisualWallBetweenTilesObjects.Add(wall, visualData);
        }

        /// <summary>
        /// Scans every shown wall and repositions those bordering the changed tile, so the cost
        /// grows with the number of walls.
        /// </summary>
        void OnTileContentChanged(PCTerrainGridTile tile)
        {
            foreach (var pair in ClusterWallToVisualWallBetweenTilesObjects)
            {
                var wall = pair.Key;
                var visualData = pair.Value;

                if (wall.OppositeTiles.LeftOrBottomTile != tile && wall.OppositeTiles.RightOrTopTile != tile)
                {
                    continue;
                }

                UpdateVisualWallPositions(wall, visualData);
            }
        }

        /// <summary>
        /// Recomputes the wall center and raises it to at least the shallow water level. A center
        /// at y −2 with the level at 0.5 is placed at 0.5; a center above the level is kept.
        /// </summary>
        void UpdateVisualWallPositions(PCClusterWall wall, ClusterWallVisualObjectData visualData)
        {
            wall.RecalculateCenterPosition();
            var position = wall.CenterPosition;

            if (position.y < TerrainGridManager.WaterManager.ShallowWaterLevel)
            {
                position.y = TerrainGridManager.WaterManager.ShallowWaterLevel;
            }

            visualData.VisualObject.transform.position = position; 
        }

        /// <summary>
        /// Walls without a visual are ignored. Otherwise it unhooks the tile events added in
        /// CreateVisualWall, forgets the wall and returns its visual to the pool.
        /// </summary>
        public void RemoveVisualWall(PCClusterWall wall)
        {
            ClusterWallVisualObjectData visualData;

            if (!ClusterWallToVisualWallBetweenTilesObjects.TryGetValue(wall, out visualData))
            {
                return;
            }

            wall.OppositeTiles.LeftOrBottomTile.EventContentChanged -= OnTileContentChanged;
            wall.OppositeTiles.RightOrTopTile.EventContentChanged -= OnTileContentChanged;

            ClusterWallToVisualWallBetweenTilesObjects.Remove(wall);

            ReturnVisualWallToPool(visualData);
        }

        /// <summary>
        /// Deactivates the visual and parents it under this controller. CreateVisualWall reuses
        /// pooled visuals in the order they were returned.
        /// </summary>
        public void ReturnVisualWallToPool(ClusterWallVisualObjectData visualData)
        {
            visualData.VisualObject.SetActive(false);
            visualData.VisualObject.transform.SetParent(transform);

            VisualWallBetweenTilesObjectsPool.Add(visualData);
        }

        /// <summary>
        /// Returns false for a missing view; otherwise returns whether the view destroyed its
        /// object.
        /// </summary>
        public bool DestroyObjectByView(PCWorldViewBase viewBase)
        {
            if (!viewBase)
            {
                return false;
            }

            return viewBase.TryDestroyViewObject();
        }

        /// <summary>
        /// Returns false when the view is missing or has no tile. Otherwise the terrain controller
        /// demounts what sits on that tile and reports the outcome.
        /// </summary>
        public bool DemountObjectByView(PCWorldViewBase viewBase)
        {
            var tile = viewBase?.TerrainGridTile;
            if (!viewBase
                || tile == null)
            {
                return false;
            }

            return TerrainGridController.DemountObjectAtTile(tile);
        }


        /// <summary>
        /// Hands a view's visual object back for reuse. Components are unassigned first, and a
        /// missing visual stops there; emission is then reset to black. With withDeactivate the
        /// object is hidden at once, unless it has PCDontDeactivateWhenReturningToPool, which
        /// handles the return itself. Without it, hiding waits for the next OnLateUpdate. While the
        /// pool map exists the object returns to its default parent and its prefab's list; after
        /// quit it is destroyed immediately.
        /// </summary>
        public void ReturnObjectToPool(PCWorldViewBase.ObjectData objData, bool withDeactivate = true)
        {
            if (objData == null)
            {
                return;
            }

            objData.UnsignVisibleObjectComponents();

            if (!objData.VisualObject)
            {
                return;
            }

            objData.ImmediateUpdateRenderersEmission(false, Color.black, 0f);

            if (withDeactivate)
            {
                var dontDeactivate = objData.VisualObject.GetComponent<PCDontDeactivateWhenReturningToPool>();
                if (dontDeactivate)
                {
                    dontDeactivate.OnReturnToPool();
                }
                else
                {
                    objData.VisualObject.TrySetActive(false);
                }
            }
            else
            {
                // The Contains check keeps each object in the deferred list only once.
                if (!ObjectsToDeactivate.Contains(objData.VisualObject))
                {
                    ObjectsToDeactivate.Add(objData.VisualObject);
                }
            }

            if (PrefabToWorldViewObjectDataListPool != null)
            {
                if (objData.VisualObject.transform.parent != objData.DefaultParentRoot)
                {
                    objData.VisualObject.transform.SetParent(objData.DefaultParentRoot, true);
                }

                List<PCWorldViewBase.ObjectData> localObjectsPool;
                if (!PrefabToWorldViewObjectDataListPool.TryGetValue(objData.ObjectPrefab, out localObjectsPool))
                {
                    localObjectsPool = new List<PCWorldViewBase.ObjectData>();
                    PrefabToWorldViewObjectDataListPool.Add(objData.ObjectPrefab, localObjectsPool);
                }
                localObjectsPool.Add(objData);
            }
            else
            {
                DestroyImmediate(objData.VisualObject);
            }
        }

        /// <summary>
        /// returns object to the pool
        /// </summary>
        /// <param name="effectData"></param>
        public void ReturnEffectToPool(PCWorldViewBase.EffectsData effectData)
        {
            // Null data or a destroyed object is ignored. Effects are hidden at once, then
            // parented under EffectsContainer and added to their prefab's list, which is created
            // on first use. After quit, when the pool map is gone, they are destroyed instead.
            if (effectData == null)
            {
                return;
            }

            if (!effectData.VisualObject)
            {
                return;
            }

            effectData.VisualObject.SetActive(false);

            if (PrefabToWorldViewEffectsDataListPool != null)
            {
                effectData.VisualObject.transform.SetParent(EffectsContainer);

                List<PCWorldViewBase.EffectsData> localObjectsPool = null;
                if (PrefabToWorldViewEffectsDataListPool.TryGetValue(effectData.ObjectPrefab, out localObjectsPool))
                {
                    localObjectsPool.Add(effectData);
                }
                else
                {
                    localObjectsPool = new List<PCWorldViewBase.EffectsData>();
                    localObjectsPool.Add(effectData);
                    PrefabToWorldViewEffectsDataListPool.Add(effectData.ObjectPrefab, localObjectsPool);
                }
            }
            else
            {
                DestroyImmediate(effectData.VisualObject);
            }
        }

        /// <summary>
        /// Keeps views that are still alive (SafeIsUnityNull also catches destroyed objects), whose
        /// structure's archetype is a PCBuilding, and that are not being deconstructed.
        /// </summary>
        public List<PCWorldViewStructure> GetBuiltOrUnderConstructionViewStructures()
        {
            return WorldViewConstructor.CreatedWorldViews.Where(v =>
            {
                if (Sirenix.Utilities.UnityExtensions.SafeIsUnityNull(v))
                {
                    return false;
                }

                var structure = v.Structure;
                if (!structure || 
                    !(structure.GetBuildableArchetype() is PCBuilding))
                {
                    return false;
                }
                
                return !structure.IsDuringDeconstruction();

            }).ToList();
        }

        /// <summary>
        /// resource deposits, not resource buildings
        /// </summary>
        /// <returns></returns>
        public List<PCWorldViewStructure> GetBuildingOrRoadStructureInstances()
        {
            // Matches views whose structure archetype is a building or a logistic road. A new list
            // is built on every call.
            return WorldViewConstructor.CreatedWorldViews.Where(v =>
                v != null
                && v.Structure != null
                && (v.Structure.GetBuildableArchetype() is PCBuilding
                    || v.Structure.GetBuildableArchetype() is PCLogisticRoad)).ToList();
        }

        /// <summary>
        /// Building archetypes only. GetBuildingTypeStructures and
        /// GetBuildingTypeStructuresShownInPriorityView filter this list further.
        /// </summary>
        public List<PCWorldViewStructure> GetBuildingStructureInstances()
        {
            return WorldViewConstructor.CreatedWorldViews.Where(v =>
                v != null
                && v.Structure != null
                && v.Structure.GetBuildableArchetype() is PCBuilding).ToList();
        }

        /// <summary>
        /// Resource deposit buildings that are not derelict. With onlyRevealed, structures whose
        /// visibility is Hidden are dropped.
        /// </summary>
        public List<PCWorldViewStructure> GetResourcesStructureInstances(bool onlyRevealed = true)
        {
            return WorldViewConstructor.CreatedWorldViews.Where(v =>
            {
                var structure = v != null ? v.Structure : null;
                return v != null
                    && structure != null
                    && structure.IsResourceDepositBuilding()
                    && !structure.IsDerelict()
                    && (!onlyRevealed || structure.Visibility != PCTerrainGridTileVisibilityController.Visibility.Hidden);
            }).ToList();
        }

        /// <summary>
        /// Derelict structures of any kind, with the same Hidden filter as
        /// GetResourcesStructureInstances.
        /// </summary>
        public List<PCWorldViewStructure> GetDerelictStructureInstances(bool onlyRevealed = true)
        {
            return WorldViewConstructor.CreatedWorldViews.Where(v =>
            {
                var structure = v != null ? v.Structure : null;
                return v != null
                    && structure != null
                    && structure.IsDerelict()
                    && (!onlyRevealed || structure.Visibility != PCTerrainGridTileVisibilityController.Visibility.Hidden);
            }).ToList();
        }

        /// <summary>
        /// Constructions or Builbings
        /// </summary>
        /// <returns></returns>
        public List<PCWorldViewStructure> GetBuildingTypeStructures()
        {
            // Filters the building views again with Unity's null check and keeps those the view
            // reports as building-type constructions.
            return GetBuildingStructureInstances().Where(instance => instance && instance.IsBuildingTypeConstruction(false)).ToList();
        }

        /// <summary>
        /// Constructions or Builbings
        /// </summary>
        /// <returns></returns>
        public List<PCWorldViewStructure> GetBuildingTypeStructuresShownInPriorityView()
        {
            return GetBuildingStructureInstances().Where(instance => instance && instance.IsBuildingShownInPriorityView()).ToList();
        }

        #endregion

        #region Debug methods

        /// <summary>
        /// Debug aid. It paints each tile's interaction pixel with a random hue at full saturation
        /// and brightness, one color per region id. It then sets DebugTextureClearLock, which
        /// DebugClearInteractionPixels releases.
        /// </summary>
        void DebugDrawRegionTiles()
        {
            var colors = new Color[TerrainGridController.TerrainRegionAvailabilityController.RegionsCount];
            for (var i = 0; i < TerrainGridController.TerrainRegionAvailabilityController.RegionsCount; i++)
            {
                colors[i] = UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 1f, 1f);
            }

            // Tile index ranges include both their minimum and maximum.
            for (var x = TerrainGridController.GetMinTileIndexX; x <= TerrainGridController.GetMaxTileIndexX; x++)
            {
                for (var y = TerrainGridController.GetMinTileIndexY; y <= TerrainGridController.GetMaxTileIndexY; y++)
                {
                    var tile = TerrainGridController.GetTile(x, y);
                    tile.TryUpdateInteractionPixel(colors[tile.RegionAvailabilityID], false, false);
                }
            }

            PCTerrainGridSectionController.DebugTextureClearLock = true;
        }

        bool IsDebugDrawTileVisibilityActive = false;

        void DebugSwitchDrawTileVisibility()
        {
            IsDebugDrawTileVisibilityActive = !IsDebugDrawTileVisibilityActive;
        }

        /// <summary>
        /// Only runs while switched on by DebugSwitchDrawTileVisibility. Revealed tiles are painted
        /// cyan and every other visibility red.
        /// </summary>
        void DebugDrawTileVisibility()
        {
            if (!IsDebugDrawTileVisibilityActive)
            {
                return;
            }

            for (var x = TerrainGridController.GetMinTileIndexX; x <= TerrainGridController.GetMaxTileIndexX; x++)
            {
                for (var y = TerrainGridController.GetMinTileIndexY; y <= TerrainGridController.GetMaxTileIndexY; y++)
                {
                    var tile = TerrainGridController.GetTile(x, y);
                    var color = Color.red;

                    switch (tile.CurrentVisibility)
                    {
                        case PCTerrainGridTileVisibilityController.Visibility.Revealed:
                            color = Color.cyan;
                            break;

                        default:
                            break;
                    }

                    tile.TryUpdateInteractionPixel(color, false, false);
                }
            }

            PCTerrainGridSectionController.DebugTextureClearLock = true;
        }

        void DebugClearInteractionPixels()
        {
            for (var x = TerrainGridController.GetMinTileIndexX; x <= TerrainGridController.GetMaxTileIndexX; x++)
            {
                for (var y = TerrainGridController.GetMinTileIndexY; y <= TerrainGridController.GetMaxTileIndexY; y++)
                {
                    var tile = TerrainGridController.GetTile(x, y);
                    tile.ClearInteractionPixel();
                }
            }

            PCTerrainGridSectionController.DebugTextureClearLock = false;
        }

        #endregion

        #region Flags

        /// <summary>
        /// Shows a preview flag with empty text. It turns the flag on and refreshes its visuals
        /// only when it was inactive, then advances it one frame.
        /// </summary>
        void UpdateFlag(PCBillboardLabel flagBillboard)
        {
            flagBillboard.Refresh("");

            if (!flagBillboard.gameObject.activeSelf)
            {
                flagBillboard.gameObject.TrySetActive(true);
                flagBillboard.UpdateVisuals(false);
            }

            flagBillboard.OnLateUpdate();
        }

        /// <summary>
        /// Preview flag for a new deposit group. It is shown only while a tile is targeted,
        /// deposit-group editing is active and an area selection has started; otherwise it is
        /// hidden. It is created at the target tile's center on first need and moved there each
        /// frame with SetOffset.
        /// </summary>
        void UpdateNewDepositFlag()
        {
            if (TerrainGridSelectionController.TargetTile == null
                || !DepositGroupSelectionController.IsDuringEditing()
                || DepositGroupSelectionController.AreaSelectionStartTile == null)
            {
                if (NewDepositGroupFlag != null)
                {
                    NewDepositGroupFlag.gameObject.TrySetActive(false);
                }
                return;
            }

            if (NewDepositGroupFlag == null)
            {
                NewDepositGroupFlag = BillboardLabelFactory.Create(DepositGroupFlagBillboardLabelPrefab, ResourcesContainer);
                NewDepositGroupFlag.Initialize(this, TerrainGridController, TerrainGridSelectionController, ResourcesContainer,
                    TerrainGridSelectionController.TargetTile.CenterPosition,
                    Vector3.one * TerrainGridSelectionController.BillboardDefaults.DepositGroupScale,
                    TerrainGridSelectionController.BillboardDefaults.DepositGroupContentScale);
                NewDepositGroupFlag.IsDepositGroupBillboard = true;
            }
            else
            {
                NewDepositGroupFlag.SetOffset(TerrainGridSelectionController.TargetTile.CenterPosition);
            }

            UpdateFlag(NewDepositGroupFlag);
        }

        /// <summary>
        /// Same pattern for exploration points. It is gated on exploration-flag mode and on the
        /// selection controller allowing a highlight or selection.
        /// </summary>
        void UpdateNewExplorationFlag()
        {
            if (TerrainGridSelectionController.TargetTile == null
                || !TerrainGridSelectionController.ExplorationFlagMode
                || !TerrainGridSelectionController.CanHighlightOrSelectSomething())
            {
                if (NewExplorationPointFlag != null)
                {
                    NewExplorationPointFlag.gameObject.TrySetActive(false);
                }

                return;
            }

            if (NewExplorationPointFlag == null)
            {
                NewExplorationPointFlag = BillboardLabelFactory.Create(ExploreFlagBillboardLabelPrefab, ResourcesContainer);
                NewExplorationPointFlag.Initialize(this, TerrainGridController, TerrainGridSelectionController, ResourcesContainer,
                    TerrainGridSelectionController.TargetTile.CenterPosition,
                    Vector3.one * TerrainGridSelectionController.BillboardDefaults.ExplorationScale,
                    TerrainGridSelectionController.BillboardDefaults.ExplorationContentScale);
            }
            else
            {
                NewExplorationPointFlag.SetOffset(TerrainGridSelectionController.TargetTile.CenterPosition);
            }

            UpdateFlag(NewExplorationPointFlag);
        }

        /// <summary>
        /// Turns the colliders of the group's covered buildings on or off. Derelict buildings keep
        /// their colliders enabled whatever value is passed, and buildings without a view are
        /// skipped.
        /// </summary>
        void SetGroupBuildingsSelectability(IDepositGroup group, bool isSelectable)
        {
            foreach (var building in group.CoveredBuildings)
            {
                var viewBuilding = WorldViewConstructor.GetViewForStructure(building.GetStructureInstance());
                if (viewBuilding != null)
                {
                    viewBuilding.EnableColliders(viewBuilding.IsDerelict || isSelectable);
                }
            }
        }

        /// <summary>
        /// Creates a new flag at the point's tile center; exploration flags are not pooled. Hover
        /// and click go to the exploration selection controller, and the flag is removed when the
        /// point raises EventDestroyed. A null point is ignored, and registering the same point
        /// twice makes Add throw.
        /// </summary>
        void OnExplorationPointCreated(PCLogisticExplorationPoint explorationPoint)
        {
            if (!explorationPoint)
            {
                return;
            }

            var flag = BillboardLabelFactory.Create(ExploreFlagBillboardLabelPrefab, ResourcesContainer);
            flag.Initialize(this, TerrainGridController, TerrainGridSelectionController, ResourcesContainer,
                explorationPoint.Tile.CenterPosition,
                Vector3.one * TerrainGridSelectionController.BillboardDefaults.ExplorationScale,
                TerrainGridSelectionController.BillboardDefaults.ExplorationContentScale, 1f, false, false, true);

            flag.IsDepositGroupBillboard = true;

            flag.EventBillboardHoverChanged += (value) =>
            {
                if (value)
                {
                    ExplorationPointsSelection.HighlightExplorationPoint(explorationPoint);
                }
                else
                {
                    ExplorationPointsSelection.UnhighlightExplorationPoint();
                }
            };
            flag.EventBillboardClicked += () =>
            {
                ExplorationPointsSelection.SelectExplorationPoint(explorationPoint);
            };

            explorationPoint.EventDestroyed += OnExplorationPointRemoved;
            
            ActiveExplorationFlags.Add(explorationPoint, flag);
            flag.UpdateVisuals(false);
        }

        /// <summary>
        /// Returns null when the point has no flag.
        /// </summary>
        public Transform GetExplorationPointTransform(PCLogisticExplorationPoint explorationPoint)
        {

            PCBillboardLabel flag;
            if (!ActiveExplorationFlags.TryGetValue(explorationPoint, out flag))
            {
                return null;
            }
            return flag.transform;
        }

        /// <summary>
        /// Plays the flare at the flag's position. A point without a live flag gets no effect.
        /// </summary>
        private void PlayFlareFX(PCLogisticExplorationPoint explorationPoint)
        {
            PCBillboardLabel flag;
            if (ActiveExplorationFlags.TryGetValue(explorationPoint, out flag) && flag && flag.gameObject)
            {
                PlayVFX(ExplorationFlare, flag.gameObject.transform.position);
            }
        }

        /// <summary>
        /// Destroys the flag object and forgets the point. Points without a flag are ignored.
        /// </summary>
        void OnExplorationPointRemoved(PCLogisticExplorationPoint explorationPoint)
        {
            PCBillboardLabel flag;
            if (ActiveExplorationFlags.TryGetValue(explorationPoint, out flag))
            {
                if (flag && flag.gameObject)
                {
                    Destroy(flag.gameObject);
                }
                ActiveExplorationFlags.Remove(explorationPoint);
            }
        }

        /// <summary>
        /// Gives a selectable deposit group a flag at its area's center tile, reusing a pooled flag
        /// when one exists. Non-selectable groups get no flag; their covered buildings' colliders
        /// are switched off instead, derelicts excepted. Hover, click and move go to the deposit
        /// group selection controller, and the text follows worker changes. The flag starts hidden
        /// while the needs filter view is active, matching OnViewChanged.
        /// </summary>
        public void OnDepositGroupCreated(IDepositGroup group)
        {
            if (group == null)
            {
                return;
            }

            if (!group.IsSelectable)
            {
                SetGroupBuildingsSelectability(group, false);
                return;
            }

            PCBillboardLabel flag = null;
            // A live flag already stored for this group is logged and sent back to the pool before
            // a new one is taken.
            if (ActiveDepositGroupFlags.TryGetValue(group, out flag) && flag != null)
            {
                Debug.LogError("OnDepositGroupCreated - We shouldn't be here!");
                ReturnFlagToPool(flag);
                flag = null;
            }

            flag = GetFlagFromPool();
            if (flag == null)
            {
                flag = BillboardLabelFactory.Create(DepositGroupFlagBillboardLabelPrefab, ResourcesContainer);
                flag.Initialize(this, TerrainGridController, TerrainGridSelectionController, ResourcesContainer,
                    group.SelectedArea.GetCenterTile().CenterPosition,
                    Vector3.one * TerrainGridSelectionController.BillboardDefaults.DepositGroupScale,
                    TerrainGridSelectionController.BillboardDefaults.DepositGroupContentScale, 1f, false, false, true);

                flag.IsDepositGroupBillboard = true;
            }
            else
            {
                // A pooled flag was initialized earlier, so only its position is moved. Its events
                // were cleared when it was returned, so the handlers below are attached again.
                flag.SetOffset(group.SelectedArea.GetCenterTile().CenterPosition);
            }

            flag.BindDepositGroup(group as PCDepositGroup);

            flag.EventBillboardHoverChanged += (value) =>
            {
                if (value)
                {
                    DepositGroupSelectionController.HighlightDepositGroup(group);
                }
                else
                {
                    DepositGroupSelectionController.UnhighlightDepositGroup(group);
                }
            };
            flag.EventBillboardClicked += () =>
            {
                DepositGroupSelectionController.SelectDepositGroup(group);
            };
            flag.EventBillboardMoved += () =>
            {
                DepositGroupSelectionController.MoveDepositGroup(group as PCDepositGroup);
            };

            SetFlagText(group, flag);

            // These lambdas capture this group and flag. The text is refreshed when a building is
            // removed and on both worker-count changes.
            group.EventBuildingRemoved += (a, b) => { SetFlagText(group, flag); };
            group.EventWorkersCountChanged += (_) => { SetFlagText(group, flag); };
            group.EventCurrentWorkersCountChanged += (_) => { SetFlagText(group, flag); };

            ActiveDepositGroupFlags.Add(group, flag);

            if (NeedsFilterView.Value.IsActiveView())
            {
                flag.Hide();
            }
            else
            {
                flag.Show();
            }

            flag.UpdateVisuals(false);
        }

        /// <summary>
        /// NeedsFilter hides every placed deposit-group flag and cancels any scavenge in progress;
        /// any other view shows the flags again.
        /// </summary>
        public void OnViewChanged(EViewType view)
        {
            if (view == EViewType.NeedsFilter)
            {
                foreach (var pair in ActiveDepositGroupFlags)
                {
                    pair.Value.Hide();
                }
                DepositGroupSelectionController.CancelScavenge();
            }
            else
            {
                foreach (var pair in ActiveDepositGroupFlags)
                {
                    pair.Value.Show();
                }
            }
        }

        private void OnClustersFilterViewActivated()
        {
            foreach (var pair in ClusterWallToVisualWallBetweenTilesObjects)
            {
                SetClusterVisibility(pair.Value, true);
            }
        }

        private void OnClustersFilterViewDeactivated()
        {
            foreach (var pair in ClusterWallToVisualWallBetweenTilesObjects)
            {
                SetClusterVisibility(pair.Value, false);
            }
        }

        /// <summary>
        /// Cancels running tweens on the wall first, so an earlier scale tween does not keep
        /// running against the new one. Cluster mode enables the collider, switches renderers to
        /// the cluster material and layer 9, and shrinks the Y scale to 0.3. Otherwise the default
        /// material, layer 0 and scale 1 are used. Both tweens take 0.25 s and ignore time scale,
        /// so they also run while paused.
        /// </summary>
        private void SetClusterVisibility(ClusterWallVisualObjectData data, bool clusterViewMode)
        {
            LeanTween.cancel(data.VisualObject);
            if (data.Collider)
            {
                data.Collider.enabled = clusterViewMode; //This is somewhat redundant, but just in case it will be for some reason necessary
            }

            data.Renderers.ForEach(r => SetClusterWallRendererActive(r, clusterViewMode));

            if (clusterViewMode)
            {
                LeanTween.scaleY(data.VisualObject, 0.3f, 0.25f).setIgnoreTimeScale(true);
            }
            else
            {
                LeanTween.scaleY(data.VisualObject, 1, 0.25f).setIgnoreTimeScale(true);
            }
       }

        private void SetClusterWallRendererActive(Renderer r, bool clusterViewActive)
        {
            if (clusterViewActive)
            {
                TerrainGridSelectionController.UpdateSharedMaterialsInRenderer(r, ClusterManager.WallClusterViewMaterial);
                r.gameObject.layer = 9;
            }
            else
            {
                TerrainGridSelectionController.UpdateSharedMaterialsInRenderer(r, ClusterManager.WallDefaultMaterial);
                r.gameObject.layer = 0;
            }
        }

        /// <summary>
        /// Destroyed flags are skipped, because these handlers are attached to the group and can
        /// still fire after the flag object is gone.
        /// </summary>
        private static void SetFlagText(IDepositGroup group, PCBillboardLabel flag)
        {
            if (!flag)
            {
                return;
            }

            flag.Refresh(flag.GetWorkforceLabel());
        }

        /// <summary>
        /// Unbinds the group, hides the flag and clears its events before pooling it, so a reused
        /// flag starts without old handlers. A flag already in the pool is not added twice.
        /// </summary>
        void ReturnFlagToPool(PCBillboardLabel flag)
        {
            flag.UnbindDepositGroup();
            flag.gameObject.TrySetActive(false);
            flag.ClearEvents();

            if (!DepositGroupFlagsPool.Contains(flag))
            {
                DepositGroupFlagsPool.Add(flag);
            }
        }

        /// <summary>
        /// Destroyed flags are purged first, so a Unity-null entry is never handed out. Returns
        /// null when the pool is empty, and the caller then creates a flag.
        /// </summary>
        PCBillboardLabel GetFlagFromPool()
        {
            PCBillboardLabel flag = null;

            DepositGroupFlagsPool.RemoveAll(x => x == null);
            if (DepositGroupFlagsPool.Count > 0)
            {
                flag = DepositGroupFlagsPool[0];
                DepositGroupFlagsPool.RemoveAt(0);
            }

            return flag;
        }

        /// <summary>
        /// Reverses OnDepositGroupCreated: selectable groups lose their flag, and non-selectable
        /// groups get their buildings' colliders back on.
        /// </summary>
        public void OnDepositGroupDisposed(IDepositGroup group)
        {
            if (group.IsSelectable)
            {
                RemoveFlag(group);
            }
            else
            {
                SetGroupBuildingsSelectability(group, true);
            }
        }

        /// <summary>
        /// Plays the scavenge-finished particles at the flag before pooling it. The dictionary
        /// entry is removed even when the stored flag is null.
        /// </summary>
        void RemoveFlag(IDepositGroup group)
        {
            if (group == null)
            {
                return;
            }

            PCBillboardLabel flag = null;
            if (ActiveDepositGroupFlags.TryGetValue(group, out flag))
            {
                if (flag != null)
                {
                    PlayParticleSystem(ScavengeFinishedVFX, flag.transform.position);
                    ReturnFlagToPool(flag);
                    flag = null;
                }

                ActiveDepositGroupFlags.Remove(group);
            }
        }

        /// <summary>
        /// Each call spawns a new copy of the effect at the position and starts it.
        /// </summary>
        private void PlayVFX(VisualEffect vfx, Vector3 position)
        {
            var vfxGo = Instantiate(vfx);
            vfxGo.transform.position = position;
            vfxGo.Play();
        }

        private void PlayParticleSystem(ParticleSystem vfx, Vector3 position)
        {
            var vfxGo = Instantiate(vfx);
            vfxGo.transform.position = position;
            vfxGo.Play();
        }
        
        #endregion

        #region Highlight of buildings

        /// <summary>
        /// Public highlight requests go through WorldObjectController. The private SetHighlightAll
        /// handlers below are hooked to its events in Awake.
        /// </summary>
        public void HighlightAllResources()
        {
            WorldObjectController.SetHighlightAllResources(true);
        }

        public void UnhighlightAllResources()
        {
            WorldObjectController.SetHighlightAllResources(false);
        }

        public void HighlightAllDerelicts()
        {
            WorldObjectController.SetHighlightAllDerelicts(true);
        }

        public void UnhighlightAllDerelicts()
        {
            WorldObjectController.SetHighlightAllDerelicts(false);
        }

        /// <summary>
        /// Stores the requested state and applies it to the resource deposits revealed right now;
        /// derelicts are excluded.
        /// </summary>
        void SetHighlightAllResources(bool active)
        {
            AllResourcesShouldBeHighlighted = active;
            var list = GetResourcesStructureInstances();
            SetHighlightOnStructures(list, active);
        }

        void SetHighlightAllDerelicts(bool active)
        {
            AllDerelictsShouldBeHighlighted = active;
            var list = GetDerelictStructureInstances();
            SetHighlightOnStructures(list, active);
        }

        /// <summary>
        /// Turning the highlight on sets a Priority range highlight in the Highlighted state;
        /// turning it off clears the range and returns to Default.
        /// </summary>
        void SetHighlightOnStructures(ICollection<PCWorldViewStructure> structures, bool active)
        {
            foreach (var structure in structures)
            {
                if (active)
                {
                    structure.SetHighlightByRange(PCBuildingRange.RangeType.Priority, EInteractionState.Highlighted);
                }
                else
                {
                    structure.SetHighlightByRange(null, EInteractionState.Default);
                }
            }
        }
        #endregion

        #region Billboards

        public void MarkAllStructuresToRefreshBillboards()
        {
            DoRefreshAllStructuresBillboards = true;
        }

        public void MarkAllBuildingsAndRoadsToRefreshBillboards()
        {
            DoRefreshAllBuildingsAndRoadsBillboards = true;
        }

        /// <summary>
        /// Translated once and then cached. If the translation is empty, it is looked up again on
        /// every call.
        /// </summary>
        public string GetWorkersLabel()
        {
            if (WorkersLabel.IsNullOrEmpty())
            {
                WorkersLabel = LocalizationStaticKeys.BUILDINGPANEL_Building_SlotTypeWorkers.GetTranslationFromId();
            }
            return WorkersLabel;
        }

        public string GetNightShiftLabel()
        {
            if (NightShiftLabel.IsNullOrEmpty())
            {
                NightShiftLabel = LocalizationStaticKeys.BUILDINGPANEL_Building_EmergencyShiftOn.GetTranslationFromId();
            }
            return NightShiftLabel;
        }

        /// <summary>
        /// Fills tooltip text for a structure view and returns true when a title was found. All
        /// outputs start empty, so a missing view or structure returns false with empty strings.
        /// Only built buildings, planned constructions and planned deconstructions get content.
        /// </summary>
        public bool TryGetStructureTooltipInfo(PCWorldViewStructure viewStructure, 
            out string title, out string additionalInfo, out string header, out string description, out bool isOneLiner)
        {
            title = "";
            additionalInfo = "";
            header = "";
            description = "";
            isOneLiner = false;

            if (!viewStructure)
            {
                return false;
            }

            var structure = viewStructure.Structure;

            if (!structure)
            {
                return false;
            }

            var structureContent = structure.GetStructureContent();

            if(structureContent.IsBuilding() || structureContent.WillBeBuilding() || structureContent.WillBeDeconstructed())
            {
                bool ignoreDeaths = false;
                if (structureContent.IsBuilding())
                {
                    var building = structureContent as PCBuildingInstance;
                    title = building.GetCachedLocalizedName();

                    // Resource deposit buildings get no workforce line. For other buildings, slots
                    // and capacities are summed over all workforces: 3 of 5 plus 2 of 4 gives
                    // "5/9" followed by the workers label.
                    if (!building.GetStructureInstance().IsResourceDepositBuilding())
                    {
                        var workforces = building.GetWorkforces();
                        if (!workforces.IsNullOrEmpty())
                        {
                            var totalSlots = workforces.Sum(workforce => workforce.GetTotalWorkforceCount());
                            var totalCapacity = workforces.Sum(workforce => workforce.GetWorkforceSlots());

                            var stringBuilder = new StringBuilder();
                            // An active or enabled emergency shift adds its icon before the count,
                            // and a colored night-shift label as a description line.
                            if (building.GetPrimaryWorkforce().IsEmergencyShiftActive || building.GetPrimaryWorkforce().IsEmergencyShiftEnabled)
                            {
                                stringBuilder
                                    .Append("<size=\"40%\"><sprite name=\"IconEmergencyShift\"></size> ")
                                    .Append("<size=\"40%\"><sprite name=\"IconCitizens\"></size> ")
                                    .Append(totalSlots)
                                    .Append("/")
                                    .Append(totalCapacity)
                                    .Append(" ")
                                    .Append(GetWorkersLabel());

                                additionalInfo = stringBuilder.ToString();
                                // The builder is reused for that description line, so it is
                                // emptied once additionalInfo has been taken.
                                stringBuilder.Clear();

                                stringBuilder.Append("<color=#55BD41>").Append(GetNightShiftLabel()).Append("</color>");

                                description = AppendToNewLine(description, stringBuilder.ToString());
                            }
                            else
                            {
                                stringBuilder
                                    .Append("<size=\"40%\"><sprite name=\"IconCitizens\"></size> ")
                                    .Append(totalSlots)
                                    .Append("/")
                                    .Append(totalCapacity)
                                    .Append(" ")
                                    .Append(GetWorkersLabel());

                                additionalInfo = stringBuilder.ToString();
                            }
                        }
                    }

                    IReadOnlyList<PCCitizenTribe> statusFilter = null;
                    IReadOnlyList<PCCitizenTribe> activeTribesFilter = null;
                    // In the needs filter view, the tribes picked in the heatmap limit both the
                    // death and status counts. When none are picked, deaths fall back to all
                    // tribes and statuses to the active tribes.
                    var isNeedsFilterActiveView = NeedsFilterView.Value.IsActiveView();
                    if (isNeedsFilterActiveView)
                    {
                        var tribes = HeatmapController.GetSelectedActiveTribesForNeeds();
                        activeTribesFilter = tribes;
                        statusFilter = tribes;
                    }

                    if (statusFilter.IsNullOrEmpty())
                    {
                        statusFilter = CitizenManager.GetTribes();
                    }

                    if (activeTribesFilter.IsNullOrEmpty())
                    {
                        activeTribesFilter = CitizenManager.GetActiveTribes();
                    }

                    // Any death sets ignoreDeaths, which later drops the ResidentsDied warning
                    // state so deaths are not reported twice.
                    var deads = building.GetStructureInstance().StatesManager.GetDeathCasesInTribesForNotification(statusFilter);
                    ignoreDeaths = deads > 0;
                    if (ignoreDeaths)
                    {
                        var deadsReasons = "";
                        var totalCutReasons = new Dictionary<PCCitizenStatusInstance, int>();

                        // Death reasons are summed per status, across the filtered tribes in the
                        // needs view or across all tribes otherwise. Zero or negative counts are
                        // skipped.
                        if (isNeedsFilterActiveView)
                        {
                            foreach (var tribe in statusFilter)
                            {
                                var reasons = structure.StatesManager.GetAllDeathCasesesInTribeForNotification(tribe);

                                if (reasons == null)
                                {
                                    continue;
                                }

                                foreach (var reason in reasons)
                                {
                                    if (reason.Value <= 0)
                                    {
                                        continue;
                                    }

                                    if (!totalCutReasons.ContainsKey(reason.Key))
                                    {
                                        totalCutReasons.Add(reason.Key, reason.Value);
                                    }
                                    else
                                    {
                                        totalCutReasons[reason.Key] += reason.Value;
                                    }
                                }
                            }
                        }
                        else
                        {
                            var reasons = structure.StatesManager.GetAllDeathCasesesInAllTribesForNotification();

                            if (reasons != null)
                            {
                                foreach (var reason in reasons)
                                {
                                    if (reason.Value <= 0)
                                    {
                                        continue;
                                    }

                                    if (!totalCutReasons.ContainsKey(reason.Key))
                                    {
                                        totalCutReasons.Add(reason.Key, reason.Value);
                                    }
                                    else
                                    {
                                        totalCutReasons[reason.Key] += reason.Value;
                                    }
                                }
                            }
                        }

                        // Builds the reason suffix. One reason gives " because of X". Several
                        // reasons give a bracketed list, with counts per reason only when more
                        // than one citizen died. For 3 deaths split 2 and 1, the suffix is " (2
                        // because of X, 1 because of Y)" and the line reads "3 Citizens are
                        // <mortality> (2 because of X, 1 because of Y)".
                        if (totalCutReasons.Count > 0)
                        {
                            var hasManyReasons = totalCutReasons.Count > 1;

                            foreach (var pair in totalCutReasons)
                            {
                                var deadCount = pair.Value;
                                var deathRequirementName = pair.Key.LocalizedName;

                                if (hasManyReasons)
                                {
                                    if (deadsReasons.Length <= 0)
                                    {
                                        deadsReasons += " (";
                                    }
                                    else
                                    {
                                        deadsReasons += ", ";
                                    }

                                }
                                else
                                { 
                                    deadsReasons += " ";
                                }

                                if (hasManyReasons && deads > 1)
                                {
                                    deadsReasons += $"{deadCount} because of {deathRequirementName}";
                                }
                                else
                                {
                                    deadsReasons += $"because of {deathRequirementName}";
                                }
                            }

                            if (hasManyReasons && deadsReasons.Length > 0)
                            {
                                deadsReasons += ")";
                            }
                        }

                        var mortalityCategoryName = CitizenNeedsDataManager.GetStatusByCategory(CitizenNeedsDataManager.StatusCategoriesAssetSet.MortalityCategory).LocalizedName;

                        // Exactly one death gives "Citizen is"; any other count gives "Citizens
                        // are".
                        var delditiveVerb = deads == 1 ? " is" : "s are";

                        var deadsText = $"{deads} Citizen{delditiveVerb} {mortalityCategoryName}{deadsReasons}";

                        description = AppendToNewLine(description, deadsText);
                    }

                    // One line per status with a positive count whose category is marked to show
                    // on building tooltips, counted for the active tribe filter.
                    var requirementStatuses = building.GetCurrentStatusCountPerInstance(activeTribesFilter);
                    foreach (var pair in requirementStatuses)
                    {
                        var requirementCount = pair.Value;
                        if (requirementCount <= 0 || !pair.Key.CategoryAsset.Data.ShowsOnBuildingTooltip)
                        {
                            continue;
                        }

                        var requirementText = "";
                        var requirementName = pair.Key.LocalizedName;
                        var delditiveVerb = requirementCount == 1 ? " is" : "s are";
                        requirementText = $"{requirementCount} Citizen{delditiveVerb} {requirementName}";

                        description = AppendToNewLine(description, requirementText);
                    }

                    // A derelict that is being scavenged gets a warning when the nearest storage
                    // receiving from it has workers but none of them is at work.
                    if (building.Building.IsDerelict && building.DerelictModulesController.IsAnyModuleDuringScavenging())
                    {
                        description = AppendToNewLine(description, GetAvailableStorageWorkersStatus(structure, ERequestConstrain.Recipient));
                    }
                }
                else if (structureContent.WillBeBuilding())
                {
                    // Construction and deconstruction sites take their title from the archetype's
                    // name key and check storage workers with the InFlow constraint.
                    var construction = structureContent as PCConstructionCommand;
                    title = construction.GetBuildableArchetype().GetNameKey().GetTranslationFromId();
                    description = AppendToNewLine(description, GetAvailableStorageWorkersStatus(structure, ERequestConstrain.InFlow));
                }
                else if (structureContent.WillBeDeconstructed())
                {
                    var deconstruction = structureContent as PCDeconstructionCommand;
                    title = deconstruction.GetBuildableArchetype().GetNameKey().GetTranslationFromId();
                    description = AppendToNewLine(description, GetAvailableStorageWorkersStatus(structure, ERequestConstrain.InFlow));
                }

                // Warning states are appended last for every structure that reaches this point.
                description = AppendToNewLine(description, GetStructureWarningStateTooltipText(structure.StatesManager.CurrentStates, ignoreDeaths));
            }


            

            // header is never filled here, so a one-liner means description and additionalInfo are
            // both empty.
            isOneLiner = description.IsNullOrEmpty() && additionalInfo.IsNullOrEmpty() && header.IsNullOrEmpty();

            return !title.IsNullOrEmpty();
        }

        /// <summary>
        /// Returns the resting-workers warning only when the closest request receiver for the
        /// constraint exists, its workforce has at least one worker, and none of its working
        /// citizens is at the workplace. Otherwise returns an empty string.
        /// </summary>
        private string GetAvailableStorageWorkersStatus(PCStructureInstance structure, ERequestConstrain requestConstrainFilter)
        {
            var storage = structure.StatesManager.GetClosestLogisticRequestReceiver(requestConstrainFilter, structure.LogisticPoint);

            if (storage)
            {
                var workforce = storage ? storage.RelatedWorkforce : null;
                if (workforce && workforce.GetTotalWorkforceCount() > 0)
                {
                    var whoIsInWorkplaceCount = workforce.WorkingCitizens.Count(w => w.IsInWorkplace());
                    if (whoIsInWorkplaceCount <= 0)
                    {
                        return LocalizationStaticKeys.BUILDINGPANEL_Warning_StorageWorkersAreResting.GetTranslationFromId();
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns an empty string when there are no states. NotEnoughBricks overrides everything
        /// and is shown alone. Otherwise each state name goes on its own line in the same warning
        /// color, and ResidentsDied is skipped when ignoreDeaths is set.
        /// </summary>
        private string GetStructureWarningStateTooltipText(IReadOnlyCollection<PCStructureStateData.StructureState> allStates, bool ignoreDeaths)
        {
            var stringBuilder = new StringBuilder();
            if (allStates.IsNullOrEmpty())
            {
                return stringBuilder.ToString();
            }

            if (allStates.Contains(PCStructureStateData.StructureState.NotEnoughBricks))
            {
                stringBuilder
                    .Append("<color=#FE544A>").Append(WorldViewConstructor.WorldViewController.StatesDataManager.TryGetStateName(PCStructureStateData.StructureState.NotEnoughBricks)).Append("</color>");
            }
            else
            {
                foreach (var state in allStates)
                {
                    if (ignoreDeaths && state == PCStructureStateData.StructureState.ResidentsDied)
                    {
                        continue;
                    }

                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append("\n");
                    }

                    stringBuilder
                        .Append("<color=#FE544A>").Append(WorldViewConstructor.WorldViewController.StatesDataManager.TryGetStateName(state)).Append("</color>");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adds a newline only when destination already has text: ("a", "b") gives "a\nb" and ("",
        /// "b") gives "b".
        /// </summary>
        private string AppendToNewLine(string destination, string textToAppend)
        {
            if (destination.Length > 0)
            {
                destination += "\n";
            }

            return destination += textToAppend;
        }


        /// <summary>
        /// Red, green and alpha come from the state color that buildingState selects; blue is then
        /// replaced with the interaction value.
        /// </summary>
        public Color GetNewColorForBuildingMesh(EInteractionState interactionState, EBuildingState buildingState, Color defaultMeshColor, int seed)
        {
            var color = defaultMeshColor;
            switch (buildingState)
            {
                case EBuildingState.Construction:
                    color = TerrainGridManager.BuildingConstructionStateView.GetColorForShader();
                    break;

                case EBuildingState.Warning:
                    color = TerrainGridManager.BuildingWarningStateView.GetColorForShader();
                    break;

                case EBuildingState.HighlightedByRange:
                    color = TerrainGridManager.BuildingHighlightedByRange.GetColorForShader();
                    break;

                default:
                    color = TerrainGridManager.BuildingDefaultStateView.GetColorForShader();
                    break;
            }

            color.b = GetBlueValueByInteractionState(interactionState, seed);

            return color;
        }

        /// <summary>
        /// Keeps the given color, except that pure black gets small fixed red and green values and
        /// full alpha. Blue always carries the interaction state.
        /// </summary>
        public static Color GetNewColorForMesh(EInteractionState interactionState, Color defaultMeshColor, int seed)
        {
            var color = defaultMeshColor;

            if (defaultMeshColor == Color.black)
            {
                color.r = 4.0f / 256.0f;
                color.g = 1.0f / 256.0f;
                color.a = 1.0f;
            }

            color.b = GetBlueValueByInteractionState(interactionState, seed);

            return color;
        }

        /// <summary>
        /// Reseeds UnityEngine.Random's shared state with seed, so one seed always yields the same
        /// value. Default gives 0, Highlighted a value in 0.004–0.496 and Selected a value in
        /// 0.504–0.996. The two ranges never overlap and neither contains 0.
        /// </summary>
        public static float GetBlueValueByInteractionState(EInteractionState interactionState, int seed)
        {
            UnityEngine.Random.InitState(seed);

            switch (interactionState)
            {
                case EInteractionState.Default:
                    return 0.0f;

                case EInteractionState.Highlighted:
                    return UnityEngine.Random.Range(0.004f, 0.496f);

                case EInteractionState.Selected:
                    return UnityEngine.Random.Range(0.504f, 0.996f);

                default:
                    return 0.0f;
            }
        }
        #endregion

        #region Exploration points

        /// <summary>
        /// When a point of interest on a derelict module is found, the first visible, not disposed
        /// billboard of that structure's view is marked selected. Clicking it moves the camera to
        /// the structure. A click, or the structure becoming selected, starts a 4 s unscaled delay
        /// that unselects the billboard and detaches both handlers. Billboards already selected are
        /// left alone, so handlers are not attached twice.
        /// </summary>
        private void OnPointOfInterestFound(PCPointOfInterestInstance pointOfInterestInstance)
        {
            if (!pointOfInterestInstance.RelatedDerelictModule)
            {
                return;
            }
            var viewStructureInstance = WorldViewConstructor.GetViewForStructure(pointOfInterestInstance.RelatedDerelictModule.RelatedStructureInstance);
            if (!viewStructureInstance)
            {
                return;
            }
            if (!viewStructureInstance.HaveBillboards)
            {
                return;
            }
            PCBillboardData billboardToSelect = null;
            foreach (var b in viewStructureInstance.Billboards.Billboards)
            {
                if (!b.Disposed && b.Visible)
                {
                    billboardToSelect = b;
                    break;
                }
            }

            if (billboardToSelect == null)
            {
                return;
            }
                
            if (billboardToSelect.Selected)
            {
                return;
            }

            billboardToSelect.Selected = true;

            billboardToSelect.EventBillboardClicked += ClickBillboard;
            viewStructureInstance.SelectionChangedEvent += SelectionDisabled;

            // Detaches itself on the first selection change, so a deselection only removes the
            // hook.
            void SelectionDisabled(bool active)
            {
                viewStructureInstance.SelectionChangedEvent -= SelectionDisabled;
                if (!active)
                {
                    return;
                }

                waitAndDeactivateBillboard();
            }

            void ClickBillboard()
            {
                RTS_Camera.Instance.SetTarget(viewStructureInstance.transform, false, true, true);

                waitAndDeactivateBillboard();
            }

            void waitAndDeactivateBillboard()
            {
                // The delayed call is tied to the view's GameObject. The view check before
                // detaching covers a view destroyed during the wait.
                LeanTween.delayedCall(viewStructureInstance.gameObject, 4f, () =>
                {
                    billboardToSelect.Selected = false;
                    billboardToSelect.EventBillboardClicked -= ClickBillboard;
                    if (viewStructureInstance)
                    {
                        viewStructureInstance.SelectionChangedEvent -= SelectionDisabled;
                    }
                }).setIgnoreTimeScale(true);
            }
        }
        #endregion

        /// <summary>
        /// Creates the two helper transforms under this controller and the billboard set anchored
        /// to CameraLastViewTargetTransform. OnGameReadyToPlay calls it before hooking camera
        /// events.
        /// </summary>
        void InitializeCameraLastViewTargetBillboard()
        {
            CameraNewViewTargetTransform = new GameObject("CameraNewViewTargetTransform").transform;
            CameraNewViewTargetTransform.SetParent(transform);
            CameraLastViewTargetTransform = new GameObject("CameraLastViewTargetTransform").transform;
            CameraLastViewTargetTransform.SetParent(transform);

            CameraLastViewTargetBillboard = new PCBillboards();
            CameraLastViewTargetBillboard.Initialize(this, CameraLastViewTargetTransform, 1f, 1f);
        }

        /// <summary>
        /// Starts fading out the comeback billboard when it marks the main island (within 0.1 in x
        /// and z) and the cursor's ground point is closer to it than half of TerrainSize, which is
        /// 64 for a size of 128. Nothing happens before the helper transform or the camera exists.
        /// </summary>
        void TryRemoveComebackCameraBillboard()
        {
            if (!CameraLastViewTargetTransform)
            {
                return;
            }

            var position = CameraLastViewTargetTransform.position;
            var mainIslandCenter = GetMainIslandCenterPosition();
            if (Mathf.Abs(position.x - mainIslandCenter.x) > 0.1f
                || Mathf.Abs(position.z - mainIslandCenter.z) > 0.1f)
            {
                return;
            }

            var cam = RTS_Camera.Instance;
            if (!cam)
            {
                return;
            }

            var cursorPos = cam.LastCursorGroundPos;
            if (Vector3.Distance(mainIslandCenter, cursorPos) >= TerrainSize * 0.5f)
            {
                return;
            }

            ScheduleRemoveCameraLastViewTargetBillboard();
        }

        /// <summary>
        /// With a followed target, the billboard normally moves to that target. It fades if the
        /// target is the main island and disappears at once otherwise. The exception is when input
        /// lock is set, the camera target is over 2 × TerrainSize from the main island and the new
        /// target is elsewhere. Then the comeback billboard is placed at the camera's current
        /// target position, so the player can return there. Without a followed target, the
        /// billboard fades out.
        /// </summary>
        void OnNewCameraTarget(bool targetFocusInputLock)
        {
            var cam = RTS_Camera.Instance;
            if (cam.targetFollow)
            {
                var targetPosition = cam.targetFollow.transform.position;
                var mainIslandPosition = GetMainIslandCenterPosition();
                var isLastSeriousCameraPositionTooFar = Vector3.Distance(mainIslandPosition, cam.TargetTransform.position) > TerrainSize * 2;
                if (!targetFocusInputLock
                    || !isLastSeriousCameraPositionTooFar
                    || (targetPosition.x.IsAlmostEqual(mainIslandPosition.x)
                        && targetPosition.z.IsAlmostEqual(mainIslandPosition.z)))
                {
                    CancelOnNewCameraTarget();
                    CameraLastViewTargetTransform.position = cam.targetFollow.transform.position;

                    if (targetPosition.x.IsAlmostEqual(mainIslandPosition.x)
                        && targetPosition.z.IsAlmostEqual(mainIslandPosition.z))
                    {
                        ScheduleRemoveCameraLastViewTargetBillboard();
                    }
                    else
                    {
                        RemoveCameraLastViewTargetBillboard();
                    }
                    return;
                }

                var setTargetposition = cam.TargetTransform.position;
                SetNewPositionForComebackCamera(setTargetposition);

                return;
            }

            ScheduleRemoveCameraLastViewTargetBillboard();
        }

        /// <summary>
        /// When no comeback billboard is visible and the camera target is more than 2 × TerrainSize
        /// from the main island horizontally (over 256 for a size of 128, heights ignored), the
        /// main island is offered as the comeback spot.
        /// </summary>
        void TrySetMainIslandPositionForComebackCamera()
        {
            if (CameraLastViewTargetBillboardData != null && CameraLastViewTargetBillboardData.Visible)
            {
                return;
            }

            var cam = RTS_Camera.Instance;
            var mainIslandCenterPosition = GetMainIslandCenterPosition();
            var mainIslandCenterPosition_noY = mainIslandCenterPosition;
            mainIslandCenterPosition_noY.y = 0;

            var camPosition_noY = cam.TargetTransform.position;
            camPosition_noY.y = 0;

            if (Vector3.Distance(mainIslandCenterPosition_noY, camPosition_noY) > TerrainSize * 2)
            {
                SetNewPositionForComebackCamera(mainIslandCenterPosition);
            }
        }
        /// <summary>
        /// Skipped when the billboard is already visible, selected and at this position. Otherwise
        /// it stops any fade, moves the anchor and adds or refreshes the root billboard. The click
        /// handler is removed before it is added, so refreshing does not stack handlers.
        /// </summary>
        void SetNewPositionForComebackCamera(Vector3 position)
        {
            if (CameraLastViewTargetBillboardData != null 
                && CameraLastViewTargetBillboardData.Visible
                && CameraLastViewTargetBillboardData.Selected
                && CameraLastViewTargetTransform.position.IsAlmostEqual(position))
            {
                return;
            }

            CancelOnNewCameraTarget();

            CameraLastViewTargetTransform.position = position;
            CameraLastViewTargetBillboardData = CameraLastViewTargetBillboard.AddOrRefreshBillboard(EBillboardType.Root, "", CameraLastViewTargetIconSprite
                , Color.white, 1f, false, false, false, null, "", true, EBillboardBackgroundStyle.DefaultBgEnabled,
                ERootBillboardFillerStyle.NoFiller, new Color(0f, 0f, 0f, 1f));
            CameraLastViewTargetBillboardData.EventBillboardClicked -= ComebackCameraToLastView;
            CameraLastViewTargetBillboardData.EventBillboardClicked += ComebackCameraToLastView;
            CameraLastViewTargetBillboardData.Selected = true;
        }

        /// <summary>
        /// Fades the billboard from full to zero alpha over 2.5 s of unscaled time and removes it
        /// at the end. Skipped when no billboard is visible or a fade is already running; the
        /// stored tween id marks a running fade.
        /// </summary>
        void ScheduleRemoveCameraLastViewTargetBillboard()
        {
            if (CameraLastViewTargetBillboard == null || !CameraLastViewTargetBillboard.HaveSomeVisibleBillboards ||
                CameraLastViewTargetBillboard_LTID >= 0)
            {
                return;
            }

            CancelOnNewCameraTarget();

            CameraLastViewTargetBillboard_LTID = LeanTween.value(CameraLastViewTargetTransform.gameObject, factor =>
            {
                // Each step rewrites the primary, icon and background alpha of billboards not
                // already being removed, and marks them dirty so the change is drawn.
                if (CameraLastViewTargetBillboard == null || !CameraLastViewTargetBillboard.HaveSomeVisibleBillboards)
                {
                    return;
                }
                foreach (var b in CameraLastViewTargetBillboard.Billboards)
                {
                    if (b.DuringRemove)
                    {
                        continue;
                    }
                    b.PrimaryColor = new Color(1f, 1f, 1f, factor);
                    b.IconColor = b.PrimaryColor;
                    b.BackgroundImageColor = new Color(0f, 0f, 0f, factor);
                    b.IsDirty = true;
                }
            }, 1f, 0f, 2.5f).setOnComplete(RemoveCameraLastViewTargetBillboard).setIgnoreTimeScale(true).id;
        }

        /// <summary>
        /// Unselects and unhooks the billboard data, removes the root billboard by its icon, and
        /// clears the fade id so a later fade can start.
        /// </summary>
        void RemoveCameraLastViewTargetBillboard()
        {
            if (CameraLastViewTargetBillboardData != null)
            {
                CameraLastViewTargetBillboardData.Selected = false;
                CameraLastViewTargetBillboardData.EventBillboardClicked -= ComebackCameraToLastView;
            }

            if (CameraLastViewTargetBillboard != null)
            {
                CameraLastViewTargetBillboard.RemoveBillboard(EBillboardType.Root, CameraLastViewTargetIconSprite);
            }

            CameraLastViewTargetBillboard_LTID = -1;
        }

        /// <summary>
        /// Sends the camera to the remembered spot by moving CameraNewViewTargetTransform there and
        /// targeting it. If that helper already sits at the spot and passes IsNotZero, the fade is
        /// stopped and the billboard removed. The billboard stays when the spot is the main island.
        /// </summary>
        void ComebackCameraToLastView()
        {
            var newCamTargetPosition = CameraNewViewTargetTransform.position;
            var mainIslandCenter = GetMainIslandCenterPosition();
            var isNewCamTargetNearlyMainIslandCenter = 
                newCamTargetPosition.x.IsAlmostEqual(mainIslandCenter.x) && newCamTargetPosition.z.IsAlmostEqual(mainIslandCenter.z);

            if (newCamTargetPosition.IsNotZero()
                && newCamTargetPosition.IsAlmostEqual(CameraLastViewTargetTransform.position))
            {
                CancelOnNewCameraTarget();

                if (!isNewCamTargetNearlyMainIslandCenter)
                {
                    RemoveCameraLastViewTargetBillboard();
                }
            }

            CameraNewViewTargetTransform.position = CameraLastViewTargetTransform.position;
            RTS_Camera.Instance.SetTarget(CameraNewViewTargetTransform, false, true, true);
        }

        /// <summary>
        /// Stops a running fade and resets the id to -1.
        /// </summary>
        void CancelOnNewCameraTarget()
        {
            if (CameraLastViewTargetBillboard_LTID >= 0)
            {
                LeanTween.cancel(CameraLastViewTargetBillboard_LTID, true);
                CameraLastViewTargetBillboard_LTID = -1;
            }
        }

        /// <summary>
        /// Computed once, then cached. It starts at the origin, then takes the map's center tile
        /// (index TerrainSize / 2 on both axes, 64 for 128). A start camera holder overrides that
        /// when one exists. Failing that, the first storage building is used, the encampment only
        /// when there is no storage building, and otherwise the first created structure. A 0.01
        /// offset in x and z is added to the result.
        /// </summary>
        Vector3 GetMainIslandCenterPosition()
        {
            if (IsMainIslandPosition)
            {
                return MainIslandPosition;
            }

            MainIslandPosition = Vector3.zero;
            var mapCenterTile = TerrainGridController.GetTile(TerrainGridManager.TerrainSize / 2, TerrainGridManager.TerrainSize / 2);
            if (mapCenterTile != null)
            {
                MainIslandPosition = mapCenterTile.CenterPosition;
            }

            var startCameraHolder = FindObjectOfType<PCMapSquareStartCameraHolder>(true);

            if (startCameraHolder)
            {
                MainIslandPosition = startCameraHolder.transform.position;
            }
            else
            {
                //last fallback, simulation can be not always fast enough to update path findings during the initial tutor blend route
                var storageBuildings = BuildingManager.GetState().CreatedStructures.StorageBuildingInstances.ToList();
                if (BuildingManager.GetState().CreatedStructures.EncampmentInstance)
                {
                    storageBuildings.Add(BuildingManager.GetState().CreatedStructures.EncampmentInstance);
                }

                if (storageBuildings.Count == 0)
                {
                    var anyClusterCorePlacementStructure = BuildingManager.GetState().CreatedStructures.Structures.FirstOrDefault();

                    if (anyClusterCorePlacementStructure)
                    {
                        MainIslandPosition = anyClusterCorePlacementStructure.VisualPosition;
                    }
                }
                else
                {
                    MainIslandPosition = storageBuildings[0].VisualPosition;
                }
            }


            MainIslandPosition.x += 0.01f;
            MainIslandPosition.z += 0.01f;
            IsMainIslandPosition = true;
            return MainIslandPosition;
        }
    }
}
