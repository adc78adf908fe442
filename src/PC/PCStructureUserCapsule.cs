/*
 * Moves and animates the on-map figure of one citizen who belongs to a structure. The figure can
 * wander over the structure's tiles, follow the waypoints of a claimed animation node, or walk out
 * to an external resource deposit and come back. Initialize attaches the capsule to one provider
 * source (usage slots, workforce or citizens holder), places the figure, picks a first waypoint
 * and subscribes to citizen, schedule, provider and moving-building events. Each LateUpdate
 * rebuilds the target from the next waypoint, turns the figure, and then either counts IdleTimer
 * down or steps UpdatePosition. On arrival, UpdatePosition calls OnJustArrivedPlace, SetIdleTimer
 * and usually SetNextWaypoint. Visibility follows a flag set (Resting, ExecutingOrder) driven by
 * schedule phases and position-change orders, and every transform write is mirrored into the
 * citizen's LastWorldPosition and LastWorldRotation so a hidden figure reappears where it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModsToolkit;
using PC.Buildings;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Logistics;
using PC.Positions;
using PC.TerrainGrid;
using PC.UI;
using PC.WorldView;
using Sirenix.Utilities;
using UnityEngine;
using VM;
using Zenject;
using Zenject.Internal;
using Object = UnityEngine.Object;

namespace PC
{
    /// <summary>
    /// Capsule for a citizen attached to a structure; it exposes that citizen and its provider
    /// through IVisibleCitizen and the provider getters below.
    /// </summary>
    public class PCStructureUserCapsule : PCBaseCapsule, IVisibleCitizen
    {
        /// <summary>
        /// Point the figure walks toward in the current frame. UpdateTargetPosition recomputes it
        /// from NextWaypointPosition, or halfway toward a moving building.
        /// </summary>
        [UnityEngine.SerializeField]
        private Vector3 TargetPosition = Vector3.zero;

        /// <summary>
        /// Range for the random pause between wander waypoints; SetIdleTimer multiplies it by 5
        /// while resting or away from the workplace. A y of zero or less turns off the whole
        /// movement block in LateUpdate.
        /// </summary>
        [SerializeField]
        private Vector2 IdleTimeMinMax = new Vector2Int(1, 5);

        private PCCitizen Citizen;

        /// <summary>
        /// Owns the visual instance, animator and props of the figure; created once with the
        /// capsule and bound to the citizen in InitializeVisuals.
        /// </summary>
        private readonly PCStructureUserCapsuleCitizen AnimatedCitizen = new PCStructureUserCapsuleCitizen();

        /// <summary>
        /// World position of the current waypoint. While WaypointToGo is set, RefreshNextWaypoint
        /// copies that transform's position here every frame, so moving waypoints are followed.
        /// </summary>
        [SerializeField]
        private Vector3 NextWaypointPosition;

        /// <summary>
        /// Holds the waypoint position that was current before the latest SetNextWaypoint call.
        /// </summary>
        [SerializeField]
        private Vector3 PrevWaypoint;

        /// <summary>
        /// While positive the figure stands still; LateUpdate subtracts TickDeltaTime each frame.
        /// float.MaxValue means wait until a coroutine or a reset elsewhere replaces it.
        /// </summary>
        private float IdleTimer;

        /// <summary>
        /// These forward to the spawner given to BaseInitialize, so they are usable only after
        /// Initialize.
        /// </summary>
        private PCCitizenScheduleManager ScheduleManager => CapsuleSpawner.ScheduleManager;
        private IGameManager GameManager => CapsuleSpawner.GameManager;
        private PCCitizenNeedsDataManager NeedsDataManager => CapsuleSpawner.NeedsDataManager;

        private PCWorldViewConstructor WorldViewConstructor => CapsuleSpawner.WorldViewConstructor;
        
        public PCLogisticRequestExecutor GetExecutor()
        {
            return null;
        }

        public PCCitizen GetCitizen()
        {
            return Citizen;
        }

        /// <summary>
        /// Set only by the usage-slots overload of Initialize; it comes first in both
        /// GetProviderLogisticPoint and GetProvider, and RefreshVisibility applies extra hiding
        /// rules only when it is set.
        /// </summary>
        public PCStructureContentUsageSlots AssignedUsageSlots { get; private set; }

        /// <summary>
        /// Set only by the workforce overload of Initialize; second in provider priority.
        /// </summary>
        public PCCitizenWorkforce CitizenWorkforce { get; private set; }
        public ICitizensHolder CitizensHolder { get; private set; }

        /// <summary>
        /// The holder counts as present only when it is a VMSerializableScriptableObject that Unity
        /// has not destroyed; a holder of any other type reads as absent here.
        /// </summary>
        public bool HasCitizensHolder => CitizensHolder as VMSerializableScriptableObject != null && !(CitizensHolder as VMSerializableScriptableObject).SafeIsUnityNull();

        /// <summary>
        /// Tries the usage slots' logistic point provider, then the workforce provider, then the
        /// citizens holder, and keeps the first non-null point. Returns null when none of the three
        /// yields one.
        /// </summary>
        public PCLogisticPoint GetProviderLogisticPoint()
        {
            PCLogisticPoint logisticPoint = null;

            if (AssignedUsageSlots && AssignedUsageSlots.HasLogisticPointProvider)
            {
                logisticPoint = AssignedUsageSlots.LogisticPointProvider.LogisticPoint;
            }
            
            if (!logisticPoint && CitizenWorkforce && CitizenWorkforce.HasWorkforceProvider)
            {
                logisticPoint = CitizenWorkforce.GetWorkforceProvider().LogisticPoint;
            }

            if (!logisticPoint && HasCitizensHolder)
            {
                logisticPoint = CitizensHolder.LogisticPoint;
            }

            return logisticPoint;
        }


        /// <summary>
        /// Same priority order as GetProviderLogisticPoint, but returns the provider object. A
        /// workforce provider that is not a VMSerializableScriptableObject yields null here without
        /// falling through to the citizens holder.
        /// </summary>
        public VMSerializableScriptableObject GetProvider()
        {
            if (AssignedUsageSlots && AssignedUsageSlots.HasLogisticPointProvider)
            {
                return (VMSerializableScriptableObject)AssignedUsageSlots.LogisticPointProvider;
            }

            if (CitizenWorkforce && CitizenWorkforce.HasWorkforceProvider)
            {
                return CitizenWorkforce.GetWorkforceProvider() as VMSerializableScriptableObject;
            }

            if (HasCitizensHolder)
            {
                return CitizensHolder as VMSerializableScriptableObject;
            }
            return null;
        }

        /// <summary>
        /// True when the provider is a moving building, or a construction production cycle command
        /// whose dedicated workforce is provided by a moving building.
        /// </summary>
        public bool IsOrWasMovingBuilding
        {
            get
            {
                var provider = GetProvider();
                if (provider is PCMovingBuildingInstance)
                {
                    return true;
                }
                else
                {
                    if (provider is PCConstructionProductionCycleCommand command)
                    {
                        if (command.DedicatedWorkforce && command.DedicatedWorkforce.HasWorkforceProvider && command.DedicatedWorkforce.GetWorkforceProvider() is PCMovingBuildingInstance)
                        {
                            return true;
                        }                    
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Set when UpdatePosition starts the walking animation and cleared in OnJustArrivedPlace.
        /// </summary>
        public bool IsDuringMove { get; private set; }

        /// <summary>
        /// First half of a two-step sleep check: CheckHasGoToSleep sets this on the first
        /// qualifying call and IsSleeping on the next one.
        /// </summary>
        public bool HasGoToSleep { get; private set; }

        /// <summary>
        /// While true and not walking, LateUpdate keeps the figure in place.
        /// </summary>
        public bool IsSleeping { get; private set; }


        /// <summary>
        /// Reasons to hide the figure, combined as bits. OnPlace is zero, meaning no reason is set.
        /// </summary>
        [System.Flags]
        public enum CitizenStateFlag
        {
            OnPlace = 0,
            Resting = 1 << 0,
            ExecutingOrder = 1 << 1,
        }

        /// <summary>
        /// Changed only through AddVisibilityFlag and RemoveVisibilityFlag, which both rerun
        /// RefreshVisibility.
        /// </summary>
        [field: SerializeField]
        public CitizenStateFlag CitizenVisibilityState { get; private set; }

        

        private PCCitizenVisualInventory CitizenVisualInstance => AnimatedCitizen.CitizenVisualInstance;
        
        /// <summary>
        /// Points the base capsule's animation code at the animator of the visual instance.
        /// </summary>
        protected override Animator SkinnedMeshAnimator => AnimatedCitizen.SkinnedMeshAnimator;

        /// <summary>
        /// Node of the structure's animation controller that this citizen has claimed;
        /// CancelWaypointToGo frees it again for other citizens.
        /// </summary>
        public ModStructureCitizenAnimationNode AnimationNode { get; private set; }

        /// <summary>
        /// Besides holding a node, this requires the node's GameObject to be active in the
        /// hierarchy.
        /// </summary>
        public bool HasActiveAnimationNode => HasAnimationNode && AnimationNode && AnimationNode.gameObject.activeInHierarchy;
        public bool HasAnimationNode => AnimationNode;

        /// <summary>
        /// Filled lazily by GetStructureCitizenAnimationsController. Code that reads the field
        /// directly depends on that method having found a controller earlier.
        /// </summary>
        private PCStructureCitizenAnimationsController StructureCitizenAnimationsController;
        /// <summary>
        /// When true, UpdatePosition keeps the vertical part of the direction to the waypoint and
        /// skips height fixing and free falling.
        /// </summary>
        private bool AllowYChangesFromAnimationNode = false;
        /// <summary>
        /// Current waypoint transform of the animation node. It stays null while wandering or doing
        /// external production, so RefreshNextWaypoint leaves NextWaypointPosition alone.
        /// </summary>
        private Transform WaypointToGo;

        /// <summary>
        /// Component read from WaypointToGo in SetWaypointToGo; it supplies the per-waypoint arrive
        /// and walk triggers.
        /// </summary>
        private ModStructureCitizenAnimationNodeCustomWaypoint CustomWaypoint;
        /// <summary>
        /// Gates the waypoint's custom walking trigger in GetProperWalkingAnimationId; cleared when
        /// the capsule is disabled or hidden.
        /// </summary>
        private bool WasReachedWaypointToGoAtLeastOnce;

        /// <summary>
        /// Set when the figure reaches an active node waypoint; RefreshPropsState then turns the
        /// node's props on, and a moving building keeps the figure pinned to the waypoint.
        /// </summary>
        private bool IsReadyToUseProps;
        /// <summary>
        /// Deposit this citizen works at outside the structure; when set, SetNextWaypoint runs the
        /// external production trip instead of random wandering.
        /// </summary>
        private PCResourceDepositInstance ExternalResourceDepositInstance;


        private const string idleAnimatorStateNameString = "Idle";
        /// <summary>
        /// Visual position of the deposit's structure, set when the deposit is claimed.
        /// </summary>
        private Vector3 ExternalProductionPosition;

        /// <summary>
        /// Trip cycle: SetNextWaypoint moves None or IsGoingBackToBuilding to
        /// IsGoingToExternalProductionPosition, SetIdleTimer turns arrival into
        /// IsDuringExternalProductionAnimation, and when that idle time runs out SetNextWaypoint
        /// switches to IsGoingBackToBuilding.
        /// </summary>
        private enum ExternalProductionStatus
        {
            None,
            IsGoingToExternalProductionPosition,
            IsDuringExternalProductionAnimation,
            IsGoingBackToBuilding
        }
        private ExternalProductionStatus CurrentExternalProductionStatus = ExternalProductionStatus.None;

        [SerializeField]
        private GameObject BoatGameObject;
        [SerializeField]
        private PCCitizenManager CitizenManager;
        
        /// <summary>
        /// Both values count in schedule TickInCycle units, and -1 means unset. The departure tick
        /// is stored when the trip starts, and the journey length is measured on arrival at the
        /// deposit.
        /// </summary>
        private int TickOfDepartureToExternalProductionPosition = -1;
        private int TimeOfJourneyToExternalProductionPosition = -1;

        /// <summary>
        /// Destination used when ShouldGoToInitialPositionAndEndTheDay is set.
        /// </summary>
        private Vector3 InitialPosition;
        /// <summary>
        /// Set by LateUpdate when the ticks left in the phase are too few for the trip; cleared at
        /// every schedule phase by HandlePhase.
        /// </summary>
        private bool ShouldGoToInitialPositionAndEndTheDay;

        /// <summary>
        /// Only records the wanted state; the GameObject is switched later by
        /// TryPerformSetBoatActivity while the figure moves.
        /// </summary>
        private void SetBoatActivity(bool shouldItBeActive)
        {
            BoatShouldBeEnabled = shouldItBeActive;
        }

        private bool BoatShouldBeEnabled;

        /// <summary>
        /// Even when a boat is wanted, it stays hidden over tiles whose ground is higher than the
        /// midpoint of the shallow and deep water levels. Returns true only if the boat's active
        /// state actually changed.
        /// </summary>
        private bool TryPerformSetBoatActivity()
        {
            var shouldItBeActive = BoatShouldBeEnabled;

            if (BoatShouldBeEnabled)
            {
                var currentTile = PCTerrainGridController.Instance.GetTileAtPos(transform.position);
                if (currentTile != null)
                {
                    // Example: with a shallow level of 2 and a deep level of 0 the limit is 1, so
                    // a tile with ground height 1.5 hides the boat.
                    var value = 0.5f * (PCTerrainGridController.Instance.WaterManager.ShallowWaterLevel + PCTerrainGridController.Instance.WaterManager.DeepWaterLevel);
                    if (currentTile.GroundHeight > value)
                    {
                        shouldItBeActive = false;
                    }                
                }
            }
            return PerformSetBoatActivity(shouldItBeActive);
        }
        /// <summary>
        /// Calls SetActive only when the boat exists and its state differs, and reports whether it
        /// did.
        /// </summary>
        private bool PerformSetBoatActivity(bool active)
        {
            if (!ZenUtilInternal.IsNull(BoatGameObject) && BoatGameObject.activeSelf != active)
            {
                BoatGameObject.SetActive(active);
                return true;
            }
            return false;    
        }

        #region INIT

        /// <summary>
        /// Each overload stores one provider source and then runs the shared setup; the other two
        /// sources keep whatever values they already held.
        /// </summary>
        public void Initialize(CapsuleSpawner capsuleSpawner, PCCitizen citizen, PCStructureContentUsageSlots assignedUsageSlots)
        {
            AssignedUsageSlots = assignedUsageSlots;

            InitializeThisClass(capsuleSpawner, citizen);
        }

        public void Initialize(CapsuleSpawner capsuleSpawner, PCCitizen citizen, PCCitizenWorkforce citizenWorkforce)
        {
            CitizenWorkforce = citizenWorkforce;

            InitializeThisClass(capsuleSpawner, citizen);
        }

        public void Initialize(CapsuleSpawner capsuleSpawner, PCCitizen citizen, ICitizensHolder citizensHolder)
        {
            CitizensHolder = citizensHolder;

            InitializeThisClass(capsuleSpawner, citizen);
        }

        /// <summary>
        /// Order matters here. Visuals must exist before the phase and order handlers run, because
        /// AddVisibilityFlag can trigger OnJustArrivedPlace, which sets animator states.
        /// </summary>
        private void InitializeThisClass(CapsuleSpawner capsuleSpawner, PCCitizen citizen)
        {
            BaseInitialize(capsuleSpawner);

            // Detaches the death handler from any previously bound citizen so that reinitializing
            // does not leave a stale subscription.
            if (Citizen != null)
            {
                Citizen.EventDeath -= OnCitizenDeath;
            }

            Citizen = citizen;
            Citizen.EventDeath += OnCitizenDeath;

            var citizenPositionManager = Citizen.PositionManager;

            InitializeVisuals();

            // Applies the current phase and order directly, since the subscribed events only
            // report later changes.
            HandlePhase(ScheduleManager.Phase);
            HandlePositionChangeOrder(citizenPositionManager.PositionChangeCommand.Order);

            // Also marks ExecutingOrder when an order is running, or when the citizen stands at a
            // logistic point that is not the provider's.
            if ((citizenPositionManager.PositionChangeCommand.IsRunning && citizenPositionManager.PositionChangeCommand.Order)
                || (citizenPositionManager.AtLogisticPoint && citizenPositionManager.LogisticPoint != GetProviderLogisticPoint()))
            {
                if (!HasVisibilityFlag(CitizenStateFlag.ExecutingOrder))
                {
                    AddVisibilityFlag(CitizenStateFlag.ExecutingOrder);
                }
            }

            // An animation node is claimed only if a controller exists and the workplace is not
            // running construction or deconstruction.
            if (GetStructureCitizenAnimationsController() && !WorkforceProviderIsRunningConstructionOrDeconstructionCommand())
            {
                TrySetAvailableAnimationNode();
            }

            // A zero LastWorldPosition means the citizen was never placed, so the figure starts at
            // a random spot of its structure instead.
            if (Citizen.LastWorldPosition.IsNotZero())
            {
                transform.rotation = Citizen.LastWorldRotation;
                transform.position = Citizen.LastWorldPosition;
            }
            else
            {
                SetPosition(GetRandomStructurePosition());
            }

            // Captured after placement; SetNextWaypoint sends the figure back here when the day
            // has to end early.
            InitialPosition = Citizen.LastWorldPosition;

            // Seed 1 is added to the random seed so this first wander point differs from the ones
            // picked with other seeds.
            SetNextWaypoint(1);

            // Subscribes last; if the provider building is already moving, BindEvents runs the
            // move-start handler at once.
            BindEvents();
        }

        /// <summary>
        /// Finds the controller once and caches it. For a moving building it is searched in that
        /// building's capsule, whose visualization-visibility event is subscribed too; otherwise it
        /// comes from the world view of the logistic point's structure. It returns null while
        /// nothing is found and retries on the next call.
        /// </summary>
        PCStructureCitizenAnimationsController GetStructureCitizenAnimationsController()
        {
            if (!StructureCitizenAnimationsController)
            {
                var movingBuildingInstance = GetProvider() as PCMovingBuildingInstance;
                if (movingBuildingInstance is not null)
                {
                    var movingBuildingCapsule = CapsuleSpawner.GetMovingBuildingCapsule(movingBuildingInstance);
                    if (movingBuildingCapsule)
                    {
                        StructureCitizenAnimationsController = movingBuildingCapsule.GetComponentInChildren<PCStructureCitizenAnimationsController>();
                        movingBuildingCapsule.EventCustomVisualizationVisibilityChanged += OnMovingBuildingCustomVisualizationVisibilityChanged;
                    }
                }
                else
                {
                    var logisticPoint = GetProviderLogisticPoint();
                    if (logisticPoint)
                    {
                        StructureCitizenAnimationsController = WorldViewConstructor.GetViewForStructure(logisticPoint.StructureInstance).GetComponentInChildren<PCStructureCitizenAnimationsController>();
                    }
                }
            }
            return StructureCitizenAnimationsController;
        }

        /// <summary>
        /// Binds the animated citizen to this capsule, registers its renderers, and makes its
        /// visual instance both the default and the current visualization.
        /// </summary>
        protected override void InitializeVisuals()
        {
            AnimatedCitizen.Initialize(CapsuleSpawner, this, Citizen);

            AnimatedCitizen.AddToRenderersHolder(RenderersHolder);
            DefaultVisualization = AnimatedCitizen.CitizenVisualInstance.gameObject;
            
            CurrentVisualization = DefaultVisualization;
            RefreshRenderers(DefaultVisualization);
        }
        #endregion


        /// <summary>
        /// Subscribes to removal from whichever provider source is set, to order start changes and
        /// schedule phases, and for moving buildings to target cancelling and move start.
        /// </summary>
        protected override void BindEvents()
        {
            base.BindEvents();

            if (AssignedUsageSlots)
            {
                AssignedUsageSlots.EventUserRemoved += OnRemovedFromUsageSlots;
            }
            if (CitizenWorkforce)
            {
                CitizenWorkforce.EventCitizenRemoved += OnRemovedFromWorkforce;
            }
            if (CitizensHolder != null)
            {
                CitizensHolder.EventCitizenRemoved += OnRemovedFromCitizensHolder;
            }
            Citizen.PositionManager.EventNonSerializedStartingPositionChange += HandlePositionChangeOrder;

            ScheduleManager.EventPhase += HandlePhase;

            var movingBuildingInstance = GetProvider() as PCMovingBuildingInstance;
            if (movingBuildingInstance is not null)
            {
                movingBuildingInstance.EventSettingNewTargetCanceled += OnMovingBuildingDisposed;
                movingBuildingInstance.PositionManager.PositionChangeCommand.EventStarted += OnMovingBuildingPositionChangeOrderStarted;

                // The start event has already passed for a building that is moving, so the handler
                // is called here with no command.
                if (movingBuildingInstance.IsMoving())
                {
                    OnMovingBuildingPositionChangeOrderStarted(null);
                }
            }
        }

        /// <summary>
        /// Every step is null-guarded because teardown can happen after part of the state is gone.
        /// The order completion handler is removed only from the citizen's current order.
        /// </summary>
        protected override void UnbindEvents()
        {
            base.UnbindEvents();

            if (AssignedUsageSlots is not null)
            {
                AssignedUsageSlots.EventUserRemoved -= OnRemovedFromUsageSlots;
            }
            if (CitizenWorkforce is not null)
            {
                CitizenWorkforce.EventCitizenRemoved -= OnRemovedFromWorkforce;
            }
            if (CitizensHolder != null)
            {
                CitizensHolder.EventCitizenRemoved -= OnRemovedFromCitizensHolder;
            }

            if (ScheduleManager is not null)
            {
                ScheduleManager.EventPhase -= HandlePhase;
            }

            if (Citizen is not null)
            {
                Citizen.EventDeath -= OnCitizenDeath;
                if (Citizen.PositionManager is not null)
                {
                    Citizen.PositionManager.EventNonSerializedStartingPositionChange -= HandlePositionChangeOrder;
                    if (Citizen.PositionManager.PositionChangeCommand is not null && Citizen.PositionManager.PositionChangeCommand.Order is not null)
                    {
                        Citizen.PositionManager.PositionChangeCommand.Order.EventCompleted -= ShowCapsuleAfterChangeOrderCompleted;
                    }
                }
            }

            var movingBuildingInstance = GetProvider() as PCMovingBuildingInstance;
            if (movingBuildingInstance is not null)
            {
                movingBuildingInstance.EventSettingNewTargetCanceled -= OnMovingBuildingDisposed;
                movingBuildingInstance.PositionManager.PositionChangeCommand.EventStarted -= OnMovingBuildingPositionChangeOrderStarted;

                var movingBuildingCapsule = CapsuleSpawner.GetMovingBuildingCapsule(movingBuildingInstance);
                if (movingBuildingCapsule)
                {
                    movingBuildingCapsule.EventCustomVisualizationVisibilityChanged -= OnMovingBuildingCustomVisualizationVisibilityChanged;
                }
            }
        }

        /// <summary>
        /// Unnormalized vector to the target, vertical part included.
        /// </summary>
        private Vector3 GetCurrentDirection()
        {
            return TargetPosition - transform.position;
        }

        /// <summary>
        /// Per-frame driver. It runs only once the game is ready and not disposing, and does
        /// nothing while time is paused, so the highlight and selection freeze as well.
        /// </summary>
        protected override void LateUpdate()
        {
            if (!TerrainGridSelectionController || !GameManager.IsGameReadyToPlay() || GameManager.IsGameDisposing())
            {
                return;
            }

            if (TimeManager.GetTimePaused)
            {
                return;
            }

            var camera = RTS_Camera.Instance;
            var isInMove = false;

            if (IdleTimeMinMax.y > 0)
            {
                UpdateTargetPosition();
                CurrentDir = GetCurrentDirection();
                // Vertical differences are dropped so that a target straight above or below does
                // not count as movement.
                CurrentDir.y = 0;

                if (!(CurrentDir.x.IsAlmostEqual(0) && CurrentDir.z.IsAlmostEqual(0)))
                {
                    isInMove = true;
                }
                CurrentDir.Normalize();

                // Turns only while moving, not idling and not sleeping, and then only while
                // walking or before the first rotation has been done.
                if (isInMove && IdleTimer <= 0 && !IsSleeping)
                {
                    if (IsDuringMove || WasFirstRotation == false)
                    {
                        UpdateRotation();
                    }
                }

                // The step in UpdatePosition follows the body's facing rather than the straight
                // line to the target, so gradual turning bends the path.
                CurrentDir = transform.forward;

                if (IdleTimer > 0)
                {
                    IdleTimer -= TimeManager.TickDeltaTime;
                    TryUpdateWaypointToGoPosition();
                }
                else
                {
                    // Work time at the deposit is over; SetNextWaypoint sees the production status
                    // and sends the figure back to the nearest structure tile.
                    if (CurrentExternalProductionStatus == ExternalProductionStatus.IsDuringExternalProductionAnimation)
                    {
                        SetNextWaypoint(2, false);
                    }

                    // A sleeping figure stays put unless it is already mid-walk.
                    if (!IsSleeping || IsDuringMove)
                    {
                        if (!IsDuringMove)
                        {
                            // The pre-move animation plays only on the first frame of a walk,
                            // while IsDuringMove is still false.
                            OnBeforeStartingMove();        
                        }
                        if (CanMoveNow())
                        {
                            UpdatePosition();
                            isInMove = true;                            
                        }
                    }
                    else
                    {
                        // Sleeping figures only resynchronise with a travelling building.
                        TryUpdateWaypointToGoPosition();
                    }
                }
            }

            UpdateHighlight();

            if (!TerrainGridController || !camera)
            {
                return;
            }

            // After movement, the separate collider is placed halfway between the figure and the
            // camera at half scale, and is then disabled for one frame if billboards are
            // interactive.
            if (isInMove)
            {
                if (MyCollider && MyCollider.gameObject != gameObject && MyCollider.gameObject.activeSelf)
                {
                    var midPointLerpPosition = Vector3.Lerp(transform.position, camera.transform.position, 0.5f);
                    var colliderTransform = MyCollider.gameObject.transform;
                    if (!midPointLerpPosition.IsAlmostEqual(colliderTransform.position))
                    {
                        colliderTransform.position = Vector3.Lerp(transform.position, camera.transform.position, 0.5f);
                        colliderTransform.localScale = Vector3.one * 0.5f;

                        if (TerrainGridSelectionController.CanInteractWithBillboards)
                        {
                            ReenableBoxCollider();
                        }
                    }
                }
            }
            UpdateSelection();

            CitizenVisualInstance.TryUpdateCurrentlyActivatedIndependentProp();
            AnimatedCitizen.TrySetDelayedTriggerIfNeeded();

            // Ends the day early when the measured trip already takes at least the ticks left in
            // the phase, or when an outbound trip has lasted that long. Example: departing at tick
            // 100, now 160, with 50 ticks left gives 60 ≥ 50, so the figure turns back to
            // InitialPosition.
            if (TimeOfJourneyToExternalProductionPosition >= CitizenManager.ScheduleManager.TicksToPhaseEnd 
                || (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingToExternalProductionPosition
                && CitizenManager.ScheduleManager.TickInCycle - TickOfDepartureToExternalProductionPosition >= CitizenManager.ScheduleManager.TicksToPhaseEnd))
            {
                ShouldGoToInitialPositionAndEndTheDay = true;
                IdleTimer = 0;
                SetNextWaypoint(2);
            }
        }

        /// <summary>
        /// Re-enabling tries to claim a node or deposit again, since disabling releases them during
        /// play.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            TryFindNewAnimationNodeIfNeeded();
        }

        /// <summary>
        /// When the building's custom visualization turns on, the citizen looks for a node and is
        /// hidden if none is found. When it turns off, a hidden figure reappears at the building
        /// capsule, props are dropped and a new waypoint is picked with seed 3.
        /// </summary>
        private void OnMovingBuildingCustomVisualizationVisibilityChanged(bool active, PCBaseCapsule baseCapsule)
        {
            if (active)
            {
                TryFindNewAnimationNodeIfNeeded();
                if (!AnimationNode)
                {
                    CurrentVisualization.TrySetActive(false);
                    return;
                }
            }
            else
            {
                if (!CurrentVisualization.activeInHierarchy)
                {
                    SetPosition(baseCapsule.transform.position);
                    CurrentVisualization.SetActive(true);
                }

                DeactivateAnimationNodeProps();
                SetNextWaypoint(3);
            }
        }

        /// <summary>
        /// The building gave up its new target, so the node is released and a fresh wander point is
        /// chosen.
        /// </summary>
        private void OnMovingBuildingDisposed()
        {
            CancelWaypointToGo();
            SetNextWaypoint(1);
        }
        private void OnMovingBuildingPositionChangeOrderStarted(PCAbstractPositionChangeCommand a)
        {
            TryFindNewAnimationNodeIfNeeded();
        }

        public override void OnGameStartedOrLoaded()
        {
            base.OnGameStartedOrLoaded();
            TryFindNewAnimationNodeIfNeeded();
        }

        /// <summary>
        /// Does nothing new while a node is held, no controller exists or construction is running;
        /// props are still refreshed in that case. With setNextWaypoint false, the status is set to
        /// going back without changing the current destination.
        /// </summary>
        private void TryFindNewAnimationNodeIfNeeded(PCResourceDepositInstance oldExternalResourceDepositInstance = null, bool setNextWaypoint = true, bool previousExternalProductionPositionWasRemoved = false)
        {
            if (AnimationNode || !GetStructureCitizenAnimationsController() || WorkforceProviderIsRunningConstructionOrDeconstructionCommand())
            {
                RefreshPropsState(); 
                return;
            }

            TrySetAvailableAnimationNode(oldExternalResourceDepositInstance);

            if (setNextWaypoint)
            {
                SetNextWaypoint(1, previousExternalProductionPositionWasRemoved);
                IdleTimer = 0;
            }
            else
            {
                CurrentExternalProductionStatus = ExternalProductionStatus.IsGoingBackToBuilding;
            }

            RefreshPropsState();
        }

        /// <summary>
        /// A deposit takes priority over a node. The remove-then-add pair keeps a single
        /// deposit-removed subscription. The previous deposit is passed to the controller lookup,
        /// and callers must have checked that the controller exists.
        /// </summary>
        private void TrySetAvailableAnimationNode(PCResourceDepositInstance oldExternalResourceDepositInstance = null)
        {
            PCResourceDepositInstance externalResourceDepositInstance;
            if (StructureCitizenAnimationsController.TryGetExternalResourceDepositInstance(out externalResourceDepositInstance, oldExternalResourceDepositInstance))
            {
                ExternalResourceDepositInstance = externalResourceDepositInstance;
                ExternalProductionPosition = ExternalResourceDepositInstance.GetStructureInstance().VisualPosition;
                ExternalResourceDepositInstance.EventNonSerializedDepositRemoved -= OnEventNonSerializedDepositRemoved;
                ExternalResourceDepositInstance.EventNonSerializedDepositRemoved += OnEventNonSerializedDepositRemoved;

                SetBoatActivity(StructureCitizenAnimationsController.BoatShouldBeEnabled);
            }
            else
            {
                AnimationNode = StructureCitizenAnimationsController.GetAvailableNode();
                AllowYChangesFromAnimationNode = AnimationNode is not null && AnimationNode.AllowYPositionChanges;
            }
        }

        /// <summary>
        /// When an outbound trip loses its deposit, the departure tick is kept so elapsed time
        /// still counts against the phase end. The search then runs with the status reset to None.
        /// An outbound figure heads to a newly found deposit, and one that was coming back keeps
        /// coming back.
        /// </summary>
        private void OnEventNonSerializedDepositRemoved(PCResourceDepositInstance removedDeposit)
        {
            var validBeforeCurrentStatus = CurrentExternalProductionStatus;
            var oldExternalResourceDepositInstance = ResetExternalResourceDepositInstance(validBeforeCurrentStatus == ExternalProductionStatus.IsGoingToExternalProductionPosition);
            TryFindNewAnimationNodeIfNeeded(oldExternalResourceDepositInstance, validBeforeCurrentStatus != ExternalProductionStatus.IsGoingBackToBuilding, true);
        }

        /// <summary>
        /// Releases the node and deposit only during normal play, not while reloading or quitting;
        /// the prop and waypoint flags are cleared in every case.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
            {
                if (AnimationNode)
                {
                    CancelWaypointToGo();
                }
                if (ExternalResourceDepositInstance)
                {
                    ResetExternalResourceDepositInstance();
                }
            }

            IsReadyToUseProps = false;
            WasReachedWaypointToGoAtLeastOnce = false;
        }

        /// <summary>
        /// Returns the deposit being released so the caller can pass it to the next search. It
        /// frees the deposit in the controller, unsubscribes, resets the status and trip timing,
        /// and asks for the boat to be hidden.
        /// </summary>
        PCResourceDepositInstance ResetExternalResourceDepositInstance(bool preserveTickOfDeparture = false)
        {
            var oldExternalResourceDepositInstance = ExternalResourceDepositInstance;

            if (!GetStructureCitizenAnimationsController())
            {
                Debug.LogWarning(this + " has no StructureCitizenAnimationsController");
            }
            else
            {
                StructureCitizenAnimationsController.FreeDeposit(ExternalResourceDepositInstance);
            }

            if (ExternalResourceDepositInstance is not null)
            {
                ExternalResourceDepositInstance.EventNonSerializedDepositRemoved -= OnEventNonSerializedDepositRemoved;
            }
            ExternalResourceDepositInstance = null;
            CurrentExternalProductionStatus = ExternalProductionStatus.None;
            if (!preserveTickOfDeparture)
            {
                TickOfDepartureToExternalProductionPosition = -1;
            }
            TimeOfJourneyToExternalProductionPosition = -1;
            SetBoatActivity(false);

            return oldExternalResourceDepositInstance;
        }

        /// <summary>
        /// For a moving building without an active node, the target sits halfway between the
        /// waypoint and the building. Example: a waypoint at (4,0,0) and a building at (0,0,0) give
        /// a target of (2,0,0).
        /// </summary>
        private void UpdateTargetPosition()
        {
            RefreshNextWaypoint();
            TargetPosition = NextWaypointPosition;

            var movingBuildingInstance = GetProvider() as PCMovingBuildingInstance;
            if (movingBuildingInstance is not null && !HasActiveAnimationNode)
            {
                TargetPosition = 0.5f * (NextWaypointPosition + movingBuildingInstance.VisualPosition);
            }
        }

        /// <summary>
        /// Keeps NextWaypointPosition on the waypoint transform while one is set.
        /// </summary>
        private void RefreshNextWaypoint()
        {
            if (!WaypointToGo)
            {
                return;
            }

            NextWaypointPosition = WaypointToGo.position;
        }

        /// <summary>
        /// Frees the node so other citizens can claim it, drops its props and clears the waypoint.
        /// </summary>
        private void CancelWaypointToGo()
        {
            if (AnimationNode)
            {
                AnimationNode.Free();
                AnimationNode = null;
                AllowYChangesFromAnimationNode = false;
            }
            DeactivateAnimationNodeProps();
            SetWaypointToGo(null);
        }

        /// <summary>
        /// If props were in use and the figure is standing, the arrival animation is replayed to
        /// leave the prop pose. A zero IdleTimer lets movement resume on the next frame.
        /// </summary>
        private void DeactivateAnimationNodeProps()
        {
            CitizenVisualInstance.ActivateCitizenProps(null);
            CitizenVisualInstance.ActivateIndependentProp(null);
            CitizenVisualInstance.DeactivateBuildingProps(null);

            if (IsReadyToUseProps)
            {
                IsReadyToUseProps = false;
                if (!IsDuringMove)
                {
                    OnJustArrivedPlace();
                }
            }
            IdleTimer = 0;
        }

        private void OnCitizenDeath(PCCitizen citizen)
        {
            Dispose();
        }

        protected override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// UnbindEvents runs before Citizen is cleared because it reads Citizen to detach handlers.
        /// </summary>
        protected override void OnDestroy()
        {
            UnbindEvents();
            AnimatedCitizen.OnDestroy();
            Citizen = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Lets the animated citizen react after the base class has rebuilt the renderer list.
        /// </summary>
        protected override void RefreshRenderers(GameObject visualization)
        {
            base.RefreshRenderers(visualization);
            AnimatedCitizen.OnRenderersRefreshed();
        }

        /// <summary>
        /// Only a citizen who is in the workplace and has a current workforce can return true here.
        /// </summary>
        private bool WorkforceProviderIsRunningConstructionOrDeconstructionCommand()
        {
            var hasCitizenAndCurrentWorkforce = Citizen && Citizen.IsInWorkplace() && Citizen.CurrentWorkforce;

            IWorkforceProvider workforceProvider = null;
            if (hasCitizenAndCurrentWorkforce)
            {
                workforceProvider = Citizen.CurrentWorkforce.GetWorkforceProvider();
            }
            if ((workforceProvider as PCConstructionCommand)?.IsRunning() == true
                || (workforceProvider as PCDeconstructionCommand)?.IsRunning() == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the next destination. A held node supplies its next waypoint. Otherwise the
        /// end-of-day flag, the deposit trip state or a random spot of the structure decides, and
        /// the seed varies that random spot.
        /// </summary>
        private void SetNextWaypoint(int seed, bool previousExternalProductionPositionWasRemoved = false)
        {
            PrevWaypoint = NextWaypointPosition;

            if (HasAnimationNode)
            {
                // The node chooses its waypoint after the current one.
                SetWaypointToGo(AnimationNode.GetNextWaypoint(WaypointToGo, false));
            }
            else
            {
                if (ShouldGoToInitialPositionAndEndTheDay)
                {
                    NextWaypointPosition = InitialPosition;
                    CurrentExternalProductionStatus = ExternalProductionStatus.IsGoingBackToBuilding;
                }
                else if (ExternalResourceDepositInstance)
                {
                    // When returning from the deposit and no structure tile exists, the zero
                    // result is ignored and the previous destination stays.
                    if (CurrentExternalProductionStatus == ExternalProductionStatus.IsDuringExternalProductionAnimation
                        || (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingToExternalProductionPosition && !previousExternalProductionPositionWasRemoved))
                    {
                        var nearestStructurePosition = GetNearestStructurePosition();
                        if (nearestStructurePosition.IsNotZero())
                        {
                            NextWaypointPosition = nearestStructurePosition;
                        }
                        CurrentExternalProductionStatus = ExternalProductionStatus.IsGoingBackToBuilding;
                        TickOfDepartureToExternalProductionPosition = -1;
                        TimeOfJourneyToExternalProductionPosition = -1;
                    }
                    else if (CurrentExternalProductionStatus == ExternalProductionStatus.None
                        || CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingBackToBuilding
                        || (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingToExternalProductionPosition && previousExternalProductionPositionWasRemoved))
                    {
                        // A removed deposit during an outbound trip leads here, so the new deposit
                        // is reached without restarting the departure tick.
                        NextWaypointPosition = ExternalProductionPosition;
                        CurrentExternalProductionStatus = ExternalProductionStatus.IsGoingToExternalProductionPosition;
                        if (!previousExternalProductionPositionWasRemoved)
                        {
                            TickOfDepartureToExternalProductionPosition = CitizenManager.ScheduleManager.TickInCycle;
                        }
                    }
                }
                else
                {
                    NextWaypointPosition = GetRandomStructurePosition(seed);
                }

                // Clears the waypoint transform so that RefreshNextWaypoint cannot overwrite the
                // position chosen above.
                SetWaypointToGo(null);
            }
            // The target is refreshed right away rather than waiting for the next LateUpdate.
            UpdateTargetPosition();
        }

        /// <summary>
        /// Setting the same transform again is skipped, so the cached custom waypoint is not looked
        /// up again.
        /// </summary>
        private void SetWaypointToGo(Transform waypoint)
        {
            if (ReferenceEquals(WaypointToGo, waypoint))
            {
                return;
            }

            WaypointToGo = waypoint;
            if (waypoint is null)
            {
                CustomWaypoint = null;
            }
            else
            {
                CustomWaypoint = waypoint.GetComponent<ModStructureCitizenAnimationNodeCustomWaypoint>();
            }
        }

        /// <summary>
        /// Disables the collider now; the coroutine turns it back on after one frame, and only if
        /// the GameObject is active.
        /// </summary>
        private void ReenableBoxCollider()
        {
            if (MyCollider && gameObject.activeInHierarchy)
            {
                MyCollider.enabled = false;
                StartCoroutine(EnableBoxColliderCoroutine);
            }
        }

        /// <summary>
        /// Each access builds a new iterator that waits one frame and then re-enables the collider
        /// unless the object has been destroyed.
        /// </summary>
        private IEnumerator EnableBoxColliderCoroutine
        {
            get
            {
                yield return null;
                if (!gameObject.SafeIsUnityNull())
                {
                    MyCollider.enabled = true;
                }
            }
        }

        /// <summary>
        /// Works out whether the figure should show, and acts only on a change, snapping to the
        /// last pose before toggling.
        /// </summary>
        protected override void RefreshVisibility()
        {
            if (this.SafeIsUnityNull()) return;

            // Only no flags or Resting alone show the figure; for example, Resting with
            // ExecutingOrder (value 3) hides it.
            var shouldBeActive = CitizenVisibilityState == 0 || CitizenVisibilityState == CitizenStateFlag.Resting;

            void CheckShouldBeActive()
            {
                if (shouldBeActive)
                {
                    // Usage-slot users are hidden when the provider is gone, when the structure is
                    // missing, or when the citizen is an active user of a different usage-slots
                    // set of the same structure.
                    if (AssignedUsageSlots)
                    {
                        if (!AssignedUsageSlots.HasLogisticPointProvider)
                        {
                            shouldBeActive = false;
                            return;
                        }

                        var structureInstance = AssignedUsageSlots.LogisticPointProvider.LogisticPoint.StructureInstance;
                        if (!structureInstance)
                        {
                            shouldBeActive = false;
                            return;
                        }

                        PCStructureContentUsageSlots providerUsageSlots = null;

                        if (structureInstance.GetStructureContent() is IPCUsageSlotsProvider usageSlotsProvider)
                        {
                            providerUsageSlots = usageSlotsProvider.GetUsageSlots();
                        }
                        else if (structureInstance.GetStructureContent() is IPCDedicatedCitizenWorkforceProvider dedicatedWorkforceProvider)
                        {
                            providerUsageSlots = dedicatedWorkforceProvider.DedicatedWorkforce?.GetUsageSlots();
                        }

                        if (providerUsageSlots && providerUsageSlots != AssignedUsageSlots && providerUsageSlots.ContainsActiveUser(Citizen))
                        {
                            shouldBeActive = false;
                            return;
                        }
                    }
                    else
                    {
                        shouldBeActive = true;
                        return;
                    }
                }
                else if (IsOrWasMovingBuilding)
                {
                    shouldBeActive = true;
                }
            }
            CheckShouldBeActive();

            // Returning early on no change avoids re-snapping the figure every time the flags are
            // refreshed.
            if (gameObject.activeSelf == shouldBeActive)
            {
                return;
            }

            // Any show or hide restores the recorded pose and ends the idle pause.
            if (Citizen && Citizen.LastWorldPosition.IsNotZero())
            {
                transform.rotation = Citizen.LastWorldRotation;
                transform.position = Citizen.LastWorldPosition;
                IdleTimer = 0;
            }
            
            gameObject.SetActive(shouldBeActive);
            // Hiding clears rotation, prop and waypoint flags and puts the animator in Idle, so
            // the figure reappears in a clean state.
            if (!shouldBeActive)
            {
                WasFirstRotation = false;
                IsReadyToUseProps = false;
                WasReachedWaypointToGoAtLeastOnce = false;

                AnimatedCitizen.SetAnimatorState(idleAnimatorStateNameString);
            }
        }

        /// <summary>
        /// Because OnPlace is zero, asking for it always returns true.
        /// </summary>
        private bool HasVisibilityFlag(CitizenStateFlag flag)
        {
            return (CitizenVisibilityState & flag) == flag;
        }


        /// <summary>
        /// Adding Resting also runs the sleep check; given its two steps, OnJustArrivedPlace runs
        /// only if HasGoToSleep was already set.
        /// </summary>
        private void AddVisibilityFlag(CitizenStateFlag flag)
        {
            CitizenVisibilityState |= flag;
            RefreshVisibility();

            if (flag == CitizenStateFlag.Resting)
            {
                CheckHasGoToSleep();
                if (IsSleeping)
                {
                    OnJustArrivedPlace();
                }
            }
        }

        private void RemoveVisibilityFlag(CitizenStateFlag flag)
        {
            CitizenVisibilityState &= ~flag;
            RefreshVisibility();
        }

        /// <summary>
        /// Unsubscribes itself once the citizen is gone. Every phase cancels the early end-of-day
        /// return, and Resting is set only when the current need activity is the rest activity and
        /// the phase string is "Phase_Rest".
        /// </summary>
        private void HandlePhase(string phase)
        {
            if (!Citizen)
            {
                ScheduleManager.EventPhase -= HandlePhase;
                return;
            }

            ShouldGoToInitialPositionAndEndTheDay = false;

            if (Citizen.NeedManager.CurrentExecutionCommand != null
                && Citizen.NeedManager.CurrentExecutionCommand.ActivityInstance.Asset == NeedsDataManager.ActivityAssetSet.RestActivityAsset && phase == "Phase_Rest")
            {
                AddVisibilityFlag(CitizenStateFlag.Resting);
            }
            else
            {
                RemoveVisibilityFlag(CitizenStateFlag.Resting);
            }
        }

        /// <summary>
        /// A null order clears ExecutingOrder. An order to a tile other than the provider's sets
        /// it. Otherwise, including when there is no provider point, the flag is cleared only when
        /// the order completes.
        /// </summary>
        private void HandlePositionChangeOrder(PCAbstractPositionChangeOrder order)
        {
            if (!order)
            {
                RemoveVisibilityFlag(CitizenStateFlag.ExecutingOrder);
                return;
            }

            var providerLogisticPoint = GetProviderLogisticPoint();
            if (providerLogisticPoint && order.DestinationTilePosIndex != providerLogisticPoint.TilePosIndex)
            {
                AddVisibilityFlag(CitizenStateFlag.ExecutingOrder);
            }
            else
            {
                order.EventCompleted += ShowCapsuleAfterChangeOrderCompleted;

            }
        }

        /// <summary>
        /// Clears the flag only if the completed order is still the citizen's current one, so a
        /// late completion of an older order does nothing.
        /// </summary>
        private void ShowCapsuleAfterChangeOrderCompleted(PCAbstractPositionChangeOrder order)
        {
            order.EventCompleted -= ShowCapsuleAfterChangeOrderCompleted;
            if (Citizen && Citizen.PositionManager.PositionChangeCommand.Order == order)
            {
                RemoveVisibilityFlag(CitizenStateFlag.ExecutingOrder);
            }
        }

        /// <summary>
        /// Chooses a base point and a scatter range, then offsets x and z randomly. The default
        /// range is half a tile. Moving buildings and construction or controller areas use two or
        /// three tiles, and a region connector tile caps it at 0.45 tile. With UnitsPerTile 2, that
        /// means 1, 4 or 6, capped at 0.9.
        /// </summary>
        private Vector3 GetRandomStructurePosition(int seed = 0)
        {
            var id = GetInstanceID();
            var randomRange = PCTerrainGridController.Instance.UnitsPerTile / 2f;

            var randomStructureTilePos = Citizen.LastWorldPosition;

            var logisticPosition = GetProviderLogisticPoint();
            if (logisticPosition)
            {
                randomStructureTilePos = logisticPosition.Tile.CenterPosition;
            }

            bool isMovingBuilding = false;

            var t = TimeManager.GetCurrentTime();

            PCMovingBuildingInstance movingBuilding = null;
            if (GetProvider() is PCMovingBuildingInstance movingBuildingInstance)
            {
                movingBuilding = movingBuildingInstance;
                isMovingBuilding = true;
            }
            

            if (isMovingBuilding && movingBuilding.LogisticRequestReceiver)
            {
                if (movingBuilding.IsMoving() && movingBuilding.PositionManager.LastEnteredTile != null)
                {
                    randomStructureTilePos = movingBuilding.PositionManager.LastEnteredTile.CenterPosition;
                    randomRange = PCTerrainGridController.Instance.UnitsPerTile * 2;
                }
                else
                {
                    randomStructureTilePos = movingBuilding.VisualPosition;
                    randomRange = PCTerrainGridController.Instance.UnitsPerTile * 3;
                }
            }
            else if (isMovingBuilding && movingBuilding.ConstructionCommand && movingBuilding.ConstructionCommand.IsConstructionRunning)
            {
                randomStructureTilePos = movingBuilding.ConstructionCommand.LogisticPoint.Tile.CenterPosition;
                randomRange = PCTerrainGridController.Instance.UnitsPerTile * 3;
            }
            else if (isMovingBuilding && movingBuilding.DeconstructionCommand && movingBuilding.DeconstructionCommand.IsConstructionRunning)
            {
                randomStructureTilePos = movingBuilding.DeconstructionCommand.LogisticPoint.Tile.CenterPosition;
                randomRange = PCTerrainGridController.Instance.UnitsPerTile * 3;
            }
            else if (StructureCitizenAnimationsController && StructureCitizenAnimationsController.gameObject.activeInHierarchy)
            {
                randomStructureTilePos = StructureCitizenAnimationsController.transform.position;
                randomRange = PCTerrainGridController.Instance.UnitsPerTile * 3;
            }
            else if (isMovingBuilding)
            {
                randomStructureTilePos = movingBuilding.VisualPosition;
                randomRange = PCTerrainGridController.Instance.UnitsPerTile * 2;
            }
            else
            {
                var availableStructureTiles = GetAvailableStructureTiles();
                if (!availableStructureTiles.IsNullOrEmpty())
                {
                    // Seeding from the instance id, the seed and the time makes the choice
                    // repeatable for one capsule at one moment but different across capsules.
                    UnityEngine.Random.InitState(id + seed + (int)(t * 1000));
                    randomStructureTilePos = availableStructureTiles.GetRandomElement().CenterPosition;
                }
            }

            if (logisticPosition && logisticPosition.Tile.HasRegionConnector() && randomRange > .45f * PCTerrainGridController.Instance.UnitsPerTile)
            {
                randomRange = .45f * PCTerrainGridController.Instance.UnitsPerTile;
            }

            // Different time multipliers give x and z separate seeds so the two offsets are not
            // equal.
            UnityEngine.Random.InitState(id + seed + (int)(t * 2000));
            randomStructureTilePos.x += UnityEngine.Random.Range(-randomRange, randomRange);
            UnityEngine.Random.InitState(id + seed + (int)(t * 3000));
            randomStructureTilePos.z += UnityEngine.Random.Range(-randomRange, randomRange);
            randomStructureTilePos = AdjustYPosition(randomStructureTilePos, null);

            return randomStructureTilePos;
        }

        /// <summary>
        /// Starts at the first available tile and moves to any neighbouring available tile that is
        /// closer, until none is, so the result is a local nearest tile. Returns zero when no tiles
        /// are available, which callers treat as no result.
        /// </summary>
        private Vector3 GetNearestStructurePosition()
        {
            var availableTiles = GetAvailableStructureTiles();
            if (availableTiles.IsNullOrEmpty())
            {
                return Vector3.zero;
            }

            var nearestAvailableTile = availableTiles[0];
            var foundBetterTileThanFirstOne = true;

            while (foundBetterTileThanFirstOne)
            {
                foundBetterTileThanFirstOne = false;
                var distance = Vector3.Distance(transform.position, nearestAvailableTile.CenterPosition);
                foreach (var tile in nearestAvailableTile.GetAllNeighborTiles().Where(tile => availableTiles.Contains(tile)))
                {
                    if (Vector3.Distance(transform.position, tile.CenterPosition) < distance)
                    {
                        nearestAvailableTile = tile;
                        foundBetterTileThanFirstOne = true;
                        break;
                    }
                }
            }
            return AdjustYPosition(nearestAvailableTile.CenterPosition, null);
        }

        /// <summary>
        /// Deep-water tiles are left out unless every occupied tile is deep water, in which case
        /// all of them are used. Returns null without a provider logistic point.
        /// </summary>
        private List<PCTerrainGridTile> GetAvailableStructureTiles()
        {
            var logisticPoint = GetProviderLogisticPoint();
            if (!logisticPoint)
            {
                return null;
            }

            var occupiedTiles = logisticPoint.StructureInstance.OccupiedTiles;
            var availableTiles = occupiedTiles.Where(tile => !tile.IsDeepWater()).ToList();

            if (availableTiles.IsNullOrEmpty())
            {
                availableTiles = occupiedTiles;
            }
            return availableTiles;
        }

        /// <summary>
        /// Free falling needs a provider logistic point. On a region connector tile the height is
        /// capped at the tile's gameplay height plus the walkable height difference; -1 is passed
        /// otherwise. Without free falling, the position is set directly, height-adjusted when
        /// fixHeight is true.
        /// </summary>
        protected override void SetPosition(Vector3 position, bool fixHeight = true, bool allowFreeFalling = true)
        {
            if (allowFreeFalling)
            {
                var providerLogisticPoint = GetProviderLogisticPoint();
                if (!providerLogisticPoint)
                {
                    allowFreeFalling = false;
                }
                else
                {
                    SetPositionByFalling(position, fixHeight, BoatGameObject.activeInHierarchy, providerLogisticPoint.Tile.HasRegionConnector()
                        ? providerLogisticPoint.Tile.GameplayHeight + CapsuleSpawner.TerrainGridManager.MaxHeightDifferenceAllowingWorkersWalk
                        : -1);
                }
            }
            
            if (!allowFreeFalling)
            {
                if (fixHeight)
                {
                    SetTransformPosition(AdjustYPosition(position, null));
                }
                else
                {
                    SetTransformPosition(position);
                }
            }

            // While a deposit is assigned, every placement also reveals terrain around the figure.
            if (ExternalResourceDepositInstance != null)
            {
                RevealTerrainAroundPosition(position);
            }
        }

        /// <summary>
        /// A tile registers an observer only when the citizen's perception exceeds the range
        /// already revealed from that tile, so repeated steps on it cost nothing.
        /// </summary>
        private void RevealTerrainAroundPosition(Vector3 position)
        {
            var tileAtPos = PCTerrainGridController.Instance.GetTileAtPos(position);
            if (Defaults.Data.CitizenPerception <= tileAtPos.VisibilityController.BiggestRangeRevealedFromThisTile)
            {
                return;
            }
            
            tileAtPos.VisibilityController.BiggestRangeRevealedFromThisTile = Defaults.Data.CitizenPerception;
            PCTerrainGridTileVisibilityController.RegisterVisibilityObserver(Defaults.Data.CitizenPerception, tileAtPos.GetLogisticPosition(), null, null);
        }

        /// <summary>
        /// Asks the animated citizen whether walking may start, telling it whether this is a
        /// moving-building citizen.
        /// </summary>
        bool CanMoveNow()
        {
            var isAStructureCitizenDuringMove = IsOrWasMovingBuilding;
            return AnimatedCitizen.CanMoveNow(isAStructureCitizenDuringMove);
        }

        /// <summary>
        /// Advances one step toward TargetPosition and handles arrival. It returns true when the
        /// figure actually moved.
        /// </summary>
        protected override bool UpdatePosition()
        {
            var isVisibilityConditionFulfilled = true;

            var hasActiveAnimationNodeAndWaypointToGo = HasActiveAnimationNode && WaypointToGo;

            var isProviderAMovingBuilding = false;
            PCMovingBuildingCapsule movingBuildingCapsule = null;
            float movingBuildingMultiplier = 1f;

            // A moving building's global modifier later divides the speed, and a hidden building
            // stops node waypoints from counting as reached.
            if (GetProvider() is PCMovingBuildingInstance movingBuilding)
            {
                movingBuildingMultiplier = movingBuilding.PositionManager.Modifiers.GlobalModifier;
                isProviderAMovingBuilding = true;
                movingBuildingCapsule = CapsuleSpawner.GetMovingBuildingCapsule(movingBuilding);

                if (hasActiveAnimationNodeAndWaypointToGo && movingBuildingCapsule && !movingBuildingCapsule.IsBuildingVisible)
                {
                    isVisibilityConditionFulfilled = false;
                }
            }

            // Distances are measured on the flat plane.
            var positionHelper = transform.position;
            positionHelper.y = 0;

            Vector3 movementVector = TargetPosition - positionHelper;
            movementVector.y = 0;

            var distance = movementVector.magnitude;

            var multiplier = 1f;

            if (isProviderAMovingBuilding)
            {
                var maxDistanceDiminishingMultiplier = 2.5f;
                var diminishingMultiplierDistance = distance;

                if (movingBuildingCapsule)
                {
                    var movingBuildingDistanceVector = movingBuildingCapsule.transform.position - positionHelper;
                    movingBuildingDistanceVector.y = 0;

                    float movingBuildingDistance = movingBuildingDistanceVector.magnitude;
                    if (movingBuildingDistance > distance)
                    {
                        diminishingMultiplierDistance = movingBuildingDistance;
                    }
                }

                // Speed grows with distance to the target or, if farther, to the building.
                // Example: a distance of 3 with UnitsPerTile 2 gives 0.8 + 1.5 = 2.3.
                multiplier = 0.8f + diminishingMultiplierDistance / PCTerrainGridController.Instance.UnitsPerTile;

                // Without a node the cap shrinks quadratically near the target: about 0.1 +
                // d²/2.5, capped for d up to 2.5. For d = 1 the cap is 0.5, so the figure slows as
                // it closes in.
                if (!hasActiveAnimationNodeAndWaypointToGo)
                {
                    var dist = Mathf.Min(maxDistanceDiminishingMultiplier, diminishingMultiplierDistance + 0.1f / (5 * PCTerrainGridController.Instance.UnitsPerTile));
                    dist /= maxDistanceDiminishingMultiplier;
                    dist *= dist;
                    dist *= maxDistanceDiminishingMultiplier;

                    maxDistanceDiminishingMultiplier = 0.1f + dist;
                }

                if (multiplier > maxDistanceDiminishingMultiplier)
                {
                    multiplier = maxDistanceDiminishingMultiplier;
                }

                multiplier /= movingBuildingMultiplier;
            }


            var velocityValue = multiplier * (HasActiveAnimationNode ? AnimationNode.MovementSpeedMultiplier : 1f);
            // Converts tick time into world units, using half a tile as the base unit of one step.
            var baseTickFrequency = Defaults.BaseTickFrequency * Defaults.BaseTicksPerLogisticTick / Defaults.LogisticPointsPerLogisticTick * Defaults.LogisticPointPerBasicTile;
            var finalVelocity = TimeManager.TickDeltaTime / baseTickFrequency * (PCTerrainGridController.Instance.UnitsPerTile / 2f) * velocityValue;

            var shouldInitiateStateChange = false;

            // The step is clamped to stop just short of the target; at a node waypoint that clamp
            // itself counts as arrival.
            if (finalVelocity > distance - 0.001f)
            {
                finalVelocity = distance - 0.001f;
                if (hasActiveAnimationNodeAndWaypointToGo)
                {
                    shouldInitiateStateChange = true;
                }
            }
            
            Vector3 movement = CurrentDir;

            // For nodes that allow vertical movement, the step starts from the full 3D position
            // and climbs or descends toward the waypoint.
            if (AllowYChangesFromAnimationNode)
            {
                movement.y = GetCurrentDirection().normalized.y;

                positionHelper = transform.position;
            }

            Vector3 finalPosition = positionHelper + movement * finalVelocity;
            var newDistance = finalPosition - positionHelper;
            newDistance.y = 0;

            if (newDistance.magnitude >= distance)
            {
                shouldInitiateStateChange = true;
            }

            var altitude = AdjustYPosition(finalPosition, null);

            // Positive when the next ground point lies below the current position, which speeds up
            // the walking animation.
            var up = (transform.position - altitude).normalized.y;

            if(BoatGameObject.activeInHierarchy)
            {
                AnimationSpeed = 1;
            }
            else
            {
                AnimationSpeed = baseTickFrequency * (multiplier * AnimationSpeedMultiplier + up);
            }

            if (isVisibilityConditionFulfilled)
            {
                // The arrival radius is 0.8 plus the tick factor for moving buildings, 0.01 with a
                // node and 0.5 otherwise.
                if (shouldInitiateStateChange || distance < (isProviderAMovingBuilding ? 0.8f + baseTickFrequency : HasAnimationNode ? 0.01f : 0.5f))
                {
                    if (hasActiveAnimationNodeAndWaypointToGo)
                    {
                        // Snaps exactly onto the waypoint without height fixing.
                        SetPosition(WaypointToGo.position, false);
                    }

                    if (hasActiveAnimationNodeAndWaypointToGo && WaypointToGo.gameObject.activeInHierarchy)
                    {
                        IsReadyToUseProps = true;
                        WasReachedWaypointToGoAtLeastOnce = true;
                    }

                    // Cancels this frame's step so the figure stays where it arrived.
                    finalPosition = positionHelper;

                    CheckHasGoToSleep();
                    OnJustArrivedPlace();

                    SetIdleTimer();

                    // During the outbound leg and the work at the deposit, the next waypoint is
                    // chosen by LateUpdate after the idle time instead.
                    if (!ExternalResourceDepositInstance || CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingBackToBuilding)
                    {
                        SetNextWaypoint(2);
                    }
                }
            }

            var difference = positionHelper - finalPosition;
            // Steps smaller than 0.01 on both x and z are not applied.
            if (Mathf.Abs(difference.x) > 0.01f || Mathf.Abs(difference.z) > 0.01f)
            {
                var fixHeight = !AllowYChangesFromAnimationNode;

                // Turning off height fixing also turns off free falling, so node-controlled
                // heights are kept.
                SetPosition(finalPosition, fixHeight, fixHeight);

                var hasSetBoatActivity = TryPerformSetBoatActivity();

                // The walking animation starts only when not idling, or when the boat was just
                // switched.
                if (hasSetBoatActivity || IdleTimer <= 0)
                {
                    if (SkinnedMeshAnimator)
                    {
                        IsDuringMove = true;
                        SetAnimatorState(GetProperWalkingAnimationId(), true);

                        var animationSpeed = Mathf.Clamp(AnimationSpeed, 0.01f, 100f);

                        SetAnimatorSpeed(animationSpeed);
                    }
                }
                return true;
            }
            
            // A moving building keeps a prop-using figure fixed on its waypoint.
            if (isProviderAMovingBuilding && hasActiveAnimationNodeAndWaypointToGo && IsReadyToUseProps)
            {
                SetPosition(WaypointToGo.position);
            }

            return false;
        }

        /// <summary>
        /// Runs while idle or sleeping. When the provider building is travelling, a prop-using
        /// figure follows its waypoint; otherwise the pause is cut to 0.001 with a node or 0.1
        /// without one, and sleep is cancelled.
        /// </summary>
        private void TryUpdateWaypointToGoPosition()
        {
            var movingBuildingInstance = GetProvider() as PCMovingBuildingInstance;
            if (movingBuildingInstance is not null && !movingBuildingInstance.IsDuringStop && !movingBuildingInstance.IsDuringConstruction)
            {
                var hasActiveAnimationNodeAndWaypointToGo = HasActiveAnimationNode && WaypointToGo;
                if (IsReadyToUseProps && hasActiveAnimationNodeAndWaypointToGo)
                {
                    SetPosition(WaypointToGo.position, false);
                }
                else if (AnimationNode != null && IdleTimer > 0.001f)
                {
                    IdleTimer = 0.001f;
                }
                else if (IdleTimer > 0.1f)
                {
                    IdleTimer = 0.1f;
                }
                HasGoToSleep = false;
                IsSleeping = false;
            }
        }

        /// <summary>
        /// The first rotation snaps; later ones slerp at 5 × AnimationSpeed, sped up near the
        /// target. Example: a distance of 0.25 multiplies it by 1 + 2 × 0.75 = 2.5. The model is
        /// turned 180 degrees while the boat is active.
        /// </summary>
        protected override void UpdateRotation()
        {
            CurrentDir.y = 0;

            if (CurrentDir.IsNotZero())
            {
                CurrentDir.Normalize();

                if (WasFirstRotation)
                {
                    var tempRotationSpeed = 5f * AnimationSpeed;

                    if (IsDuringMove)
                    {
                        Vector3 movementVector = TargetPosition - transform.position;
                        movementVector.y = 0;
                        float distance = movementVector.magnitude;

                        tempRotationSpeed *= 1 + 2 * (1 - Mathf.Clamp(distance, 0, 1));
                    }

                    SetTransformRotation(Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(CurrentDir, Vector3.up), tempRotationSpeed * TimeManager.TickDeltaTime));
                }
                else
                {
                    SetTransformRotation(Quaternion.LookRotation(CurrentDir, Vector3.up));
                }
            }
            SkinnedMeshAnimator.transform.localRotation = Quaternion.Euler(0, BoatGameObject.activeInHierarchy ? 180 : 0, 0);
            base.UpdateRotation();
        }

        /// <summary>
        /// Mirrors the pose into the citizen so it survives hiding and reinitialization.
        /// </summary>
        protected override void SetTransformPosition(Vector3 position)
        {
            base.SetTransformPosition(position);
            if (Citizen)
            {
                Citizen.LastWorldPosition = transform.position;
                Citizen.LastWorldRotation = transform.rotation;
            }
        }

        protected override void SetTransformRotation(Quaternion rotation)
        {
            base.SetTransformRotation(rotation);
            if (Citizen)
            {
                Citizen.LastWorldRotation = transform.rotation;
            }
        }

        /// <summary>
        /// Decides how long to stand after arriving, based on the node, the deposit trip, the
        /// moving building or plain wandering, in that order.
        /// </summary>
        private void SetIdleTimer()
        {
            if (HasActiveAnimationNode)
            {
                if (AnimationNode.HasMovementWaypoints())
                {
                    var customWaypoint = WaypointToGo ? CustomWaypoint : null;
                    if (!customWaypoint || customWaypoint.ArriveOnPlaceAnimationTriggerName.IsNullOrEmpty())
                    {
                        IdleTimer = 0;
                    }
                    else
                    {
                        // Waits without limit until the coroutine replaces it with the arrival
                        // clip length.
                        IdleTimer = float.MaxValue;
                        StartCoroutine(SetIdleTimerWithDelay());
                    }
                }
                else
                {
                    // A node without movement waypoints keeps the figure in place until something
                    // else resets IdleTimer.
                    IdleTimer = float.MaxValue;
                }
                return;
            }

            if (ExternalResourceDepositInstance != null)
            {
                if (CurrentExternalProductionStatus != ExternalProductionStatus.None && !GetStructureCitizenAnimationsController())
                {
                    Debug.LogWarning(this + " has no StructureCitizenAnimationsController");
                }

                if (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingToExternalProductionPosition)
                {
                    // Falls back to a 10 to 15 range when the controller is missing.
                    var timeRange = StructureCitizenAnimationsController ? StructureCitizenAnimationsController.ExternalProductionWorkingTimeRange : new Vector2(10, 15) ;


                    IdleTimer = UnityEngine.Random.Range(timeRange.x, timeRange.y);
                    CurrentExternalProductionStatus = ExternalProductionStatus.IsDuringExternalProductionAnimation;

                    // Used by LateUpdate to decide whether another trip still fits into the phase.
                    TimeOfJourneyToExternalProductionPosition = CitizenManager.ScheduleManager.TickInCycle - TickOfDepartureToExternalProductionPosition;
                }
                else if (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingBackToBuilding)
                {
                    IdleTimer = StructureCitizenAnimationsController ? StructureCitizenAnimationsController.ExternalProductionReturnFinishAnimationDuration : 1f;
                }
                return;
            }

            // Moving-building citizens never pause.
            if (IsOrWasMovingBuilding)
            {
                IdleTimer = 0;
                return;
            }

            // Seeded from the instance id and the time, like the wander positions, but with its
            // own multiplier.
            UnityEngine.Random.InitState(GetInstanceID() + (int)(TimeManager.GetCurrentTime() * 4000));
            float restingModifier = 1f;
            if (!Citizen.IsInWorkplace() || HasVisibilityFlag(CitizenStateFlag.Resting))
            {
                restingModifier = 5f;
            }
            // Example: with a range of 1 to 5, a resting citizen or one away from the workplace
            // waits 5 to 25.
            IdleTimer = UnityEngine.Random.Range(IdleTimeMinMax.x, IdleTimeMinMax.y) * restingModifier;
        }

        /// <summary>
        /// Waits until the animator reports a next clip, which means a transition is underway, and
        /// then sets the pause to that clip's length minus one tick.
        /// </summary>
        IEnumerator SetIdleTimerWithDelay()
        {
            while (!HasAnyNextAnimatorClip())
            {
                yield return null;
            }
            var animatorClipInfo = GetNextAnimatorClipInfo();
            while (animatorClipInfo.Length == 0)
            {
                yield return null;
                animatorClipInfo = GetNextAnimatorClipInfo();
            }
            var clip = animatorClipInfo[0].clip;

            if (!clip)
            {
                Debug.LogError("animatorClipInfo.clip == null");
                yield break;
            }

            IdleTimer = clip.length - TimeManager.TickDeltaTime;
        }

        private bool HasAnyNextAnimatorClip()
        {
            return SkinnedMeshAnimator.GetNextAnimatorClipInfoCount(0) > 0;
        }
        private AnimatorClipInfo[] GetNextAnimatorClipInfo()
        {
            return SkinnedMeshAnimator.GetNextAnimatorClipInfo(0);
        }

        /// <summary>
        /// Priority: the waypoint's own walking trigger after the first arrival, then the node
        /// trigger, then the trip's outbound or return animation, then the default walking
        /// animation.
        /// </summary>
        private string GetProperWalkingAnimationId()
        {
            if (WaypointToGo && WasReachedWaypointToGoAtLeastOnce)
            {
                var customWaypoint = CustomWaypoint;
                if (customWaypoint && !customWaypoint.WalkingToThisWaypointAnimationTriggerName.IsNullOrEmpty())
                {
                    return customWaypoint.WalkingToThisWaypointAnimationTriggerName;
                }
            }
            if (CanPlayAnimationNodeWithMovementWaypoints())
            {
                return AnimationNode.AnimationTriggerName;

            }
            if (CurrentExternalProductionStatus != ExternalProductionStatus.None && !GetStructureCitizenAnimationsController())
            {
                Debug.LogWarning(this + " has no StructureCitizenAnimationsController");
            }
            else if (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingToExternalProductionPosition
                && !StructureCitizenAnimationsController.ExternalProductionWalkingToAnimation.IsNullOrEmpty())
            {
                    // "BoatSwimming" is skipped only when a boat object exists but is inactive.
                    if(!StructureCitizenAnimationsController.ExternalProductionWalkingToAnimation.Equals("BoatSwimming") || !this.BoatGameObject || this.BoatGameObject.activeSelf)
                {
                    return StructureCitizenAnimationsController.ExternalProductionWalkingToAnimation;
                }
            }
            
            else if (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingBackToBuilding
                && !StructureCitizenAnimationsController.ExternalProductionReturnWalkingAnimation.IsNullOrEmpty())
            {
                if (!StructureCitizenAnimationsController.ExternalProductionReturnWalkingAnimation.Equals("BoatSwimming") || !this.BoatGameObject || this.BoatGameObject.activeSelf)
                {
                    return StructureCitizenAnimationsController.ExternalProductionReturnWalkingAnimation;
                }
            }

            return AnimatedCitizen.GetProperWalkingAnimationId();
        }

        /// <summary>
        /// Chooses the node trigger when the node can play it, otherwise the animated citizen's
        /// pre-move animation; an empty trigger is not sent.
        /// </summary>
        private void OnBeforeStartingMove()
        {
            var animationTriggerToCall = "Idle";
            if (CanPlayAnimationNodeWithMovementWaypoints())
            {
                animationTriggerToCall = AnimationNode.AnimationTriggerName;
            }
            else
            {
                animationTriggerToCall = AnimatedCitizen.GetProperBeforeStartingMoveAnimationId();
            }
            if(animationTriggerToCall.Length > 0)
            {
                SetAnimatorState(animationTriggerToCall);
            }
        }

        /// <summary>
        /// True for an active node with movement waypoints once props are in use or the figure
        /// stands on the waypoint; with no waypoint the distance reads as zero.
        /// </summary>
        private bool CanPlayAnimationNodeWithMovementWaypoints()
        {
            return HasActiveAnimationNode 
                && AnimationNode.HasMovementWaypoints() 
                && (IsReadyToUseProps
                    || GetFlatDistanceToWaypointToGo().IsAlmostZero());
        }

        private float GetFlatDistanceToWaypointToGo()
        {
            if (!WaypointToGo)
            {
                return 0;
            }

            var flatDistance = WaypointToGo.position - transform.position;
            flatDistance.y = 0;
            return flatDistance.magnitude;
        }

        /// <summary>
        /// Picks the arrival animation: the waypoint's or node's trigger, then the trip's
        /// return-finish or a random production animation, then the default. It resets the animator
        /// speed and ends the walk.
        /// </summary>
        private void OnJustArrivedPlace()
        {
            string animationTriggerToCall = idleAnimatorStateNameString;
            if (HasActiveAnimationNode)
            {
                var customWaypoint = WaypointToGo ? CustomWaypoint : null;
                if (customWaypoint && !customWaypoint.ArriveOnPlaceAnimationTriggerName.IsNullOrEmpty())
                {
                    animationTriggerToCall = customWaypoint.ArriveOnPlaceAnimationTriggerName;
                }
                else
                {
                    animationTriggerToCall = AnimationNode.AnimationTriggerName;
                }
            }
            else if (ExternalResourceDepositInstance)
            {
                if (CurrentExternalProductionStatus != ExternalProductionStatus.None && !GetStructureCitizenAnimationsController())
				{
                    Debug.LogWarning(this + " has no StructureCitizenAnimationsController");
                }
                else if (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingBackToBuilding 
                    && !StructureCitizenAnimationsController.ExternalProductionReturnFinishAnimation.IsNullOrEmpty())
                {
                    animationTriggerToCall = StructureCitizenAnimationsController.ExternalProductionReturnFinishAnimation;
                }
                else if (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingToExternalProductionPosition)
                {
                    animationTriggerToCall = StructureCitizenAnimationsController.ExternalProductionAnimations.GetRandomElement();
                }
            }
            else
            {
                animationTriggerToCall = AnimatedCitizen.GetProperJustArrivedPlaceAnimationId();
            }
            SetAnimatorState(animationTriggerToCall);
            SetAnimatorSpeed(1f);
            IsDuringMove = false;
        }

        /// <summary>
        /// Writes the speed only when it differs noticeably.
        /// </summary>
        private void SetAnimatorSpeed(float value)
        {
            if (!Mathf.Approximately(SkinnedMeshAnimator.speed, value))
            {
                SkinnedMeshAnimator.speed = value;
            }
        }

        /// <summary>
        /// Sleep applies only away from the workplace, when the citizen is sick, hospitalized, or
        /// resting in "Phase_Rest", and no position change is running. The first qualifying call
        /// sets HasGoToSleep and a later one sets IsSleeping; any failing check clears both.
        /// </summary>
        private void CheckHasGoToSleep()
        {
            if (Citizen && !Citizen.IsInWorkplace())
            {
                if (Citizen.CitizenDiseaseManager.IsSick() || Citizen.CitizenDiseaseManager.IsHospitalized() ||
                    (HasVisibilityFlag(CitizenStateFlag.Resting) && ScheduleManager.Phase == "Phase_Rest"))
                {
                    if (!Citizen.PositionManager.PositionChangeCommand || !Citizen.PositionManager.PositionChangeCommand.IsRunning)
                    {
                        if (!HasGoToSleep)
                        {
                            HasGoToSleep = true;
                        }
                        else
                        {
                            IsSleeping = true;
                        }
                        return;
                    }
                }
            }

            HasGoToSleep = false;
            IsSleeping = false;
        }

        /// <summary>
        /// These removal events report every citizen of the provider, so only removal of this
        /// capsule's citizen disposes it.
        /// </summary>
        private void OnRemovedFromUsageSlots(PCStructureContentUsageSlots assignedUsageSlots, PCCitizen citizen)
        {
            if (Citizen != citizen)
            {
                return;
            }

            Dispose();
        }

        private void OnRemovedFromWorkforce(PCCitizenWorkforce workforceProvider, PCCitizen citizen)
        {
            if (Citizen != citizen)
            {
                return;
            }
            Dispose();
        }

        private void OnRemovedFromCitizensHolder(ICitizensHolder citizensHolder, PCCitizen citizen)
        {
            if (Citizen != citizen)
            {
                return;
            }
                
            Dispose();
        }

        /// <summary>
        /// Returns false without side effects when the animated citizen rejects the state.
        /// </summary>
        protected override bool SetAnimatorState(string newState, bool isItWalkingState = false)
        {
            if (!AnimatedCitizen.SetAnimatorState(newState))
            {
                return false;
            }

            RefreshPropsState(newState);
            // A non-walking state on a node without movement waypoints turns the figure to the
            // node's rotation.
            if (!isItWalkingState && HasActiveAnimationNode && !AnimationNode.HasMovementWaypoints())
            {
                SetTransformRotation(AnimationNode.transform.rotation);
            }

            // Clears any offset the animator's transform picked up, so the model stays centred on
            // the capsule.
            var skinnedMeshAnimatorTransform = AnimatedCitizen.SkinnedMeshAnimator.transform;
            skinnedMeshAnimatorTransform.localRotation = Quaternion.identity;
            skinnedMeshAnimatorTransform.localPosition = Vector3.zero;

            return true;
        }

        /// <summary>
        /// Shows node props while they are in use, the backpack while the building moves, and the
        /// trip's walking item. Showing a walking item returns early, skipping the props tied to
        /// the animation state.
        /// </summary>
        void RefreshPropsState(string animationStateName = null)
        {
            if (!CitizenVisualInstance)
            {
                return;
            }

            if (IsReadyToUseProps)
            {
                var animationNode = HasActiveAnimationNode ? AnimationNode : null;
                CitizenVisualInstance.ActivateCitizenProps(animationNode);
                CitizenVisualInstance.DeactivateBuildingProps(animationNode);
                CitizenVisualInstance.ActivateIndependentProp(animationNode);
            }
            else
            {
                CitizenVisualInstance.ActivateCitizenProps(null);
            }
            var movingBuildingInstance = GetProvider() as PCMovingBuildingInstance;
            var isAMovingBuilding = movingBuildingInstance is not null && movingBuildingInstance.IsMoving();
            CitizenVisualInstance.SetCitizenPropVisible("backpack", isAMovingBuilding);

            if (CurrentExternalProductionStatus != ExternalProductionStatus.None && !GetStructureCitizenAnimationsController())
            {
                Debug.LogWarning(this + " has no StructureCitizenAnimationsController");
            }
            else
            {
                if (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingToExternalProductionPosition
                    && !StructureCitizenAnimationsController.ExternalProductionWalkingToItem.IsNullOrEmpty())
                {
                    CitizenVisualInstance.SetCitizenPropVisible(StructureCitizenAnimationsController.ExternalProductionWalkingToItem, true);
                    return;
                }
                else if (CurrentExternalProductionStatus == ExternalProductionStatus.IsGoingBackToBuilding
                    && !StructureCitizenAnimationsController.ExternalProductionReturnWalkingItem.IsNullOrEmpty())
                {
                    CitizenVisualInstance.SetCitizenPropVisible(StructureCitizenAnimationsController.ExternalProductionReturnWalkingItem, true);
                    return;
                }
            }

            if (ExternalResourceDepositInstance
                && !animationStateName.IsNullOrEmpty())
            {
                CitizenVisualInstance.ChangeAnimationAssociatedPropsActivity(animationStateName, true);
            }
        }
    }
}
