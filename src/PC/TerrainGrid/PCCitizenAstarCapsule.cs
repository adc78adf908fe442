/*
 * Shows a single citizen moving along a path on the map, and stores every position and rotation
 * change back on the citizen so the next capsule can start from the same spot. Initialize
 * subscribes to the citizen's death and looks up the logistic executor that belongs to this
 * citizen. For executors with a non-default animation type, completing the request switches the
 * animator to a working pose. In that case command completion is held back until the citizen's
 * next position change command starts, and then the capsule disposes. Billboards show either the
 * selected structure's resource amount or, under the needs heatmap, the citizen's need icons.
 */
using JetBrains.Annotations;
using PC.Citizens;
using PC.Logistics;
using PC.Positions;
using PC.UI;
using PC.WorldView;
using UnityEngine;
using VM;

namespace PC.TerrainGrid
{
    public class PCCitizenAstarCapsule : AStarCapsule, IVisibleCitizen
    {
        /// <summary>
        /// Owns the animator and the citizen visual instance; animator state changes and the
        /// SkinnedMeshAnimator property both go through it.
        /// </summary>
        private readonly PCAstarCapsuleCitizen AnimatedCitizen = new PCAstarCapsuleCitizen();

        /// <summary>
        /// InitializeVisuals seeds this with Citizen.ID, so a given citizen always gets the same
        /// boat prefab.
        /// </summary>
        [SerializeField] private AStarCapsulePrefabRandomizer BoatRandomizer;

        private Vector3 PreviousFrameTransformTargetPosition = Vector3.zero;

        private PCCitizen Citizen;

        /// <summary>
        /// Set to true by OnReachedAnimatedRequestPoint once the executor's request completes and
        /// the working pose is playing.
        /// </summary>
        private bool _ReachedAnimationPoint;

        /// <summary>
        /// True only while UpdatePosition runs; every exit path of that method sets it back to
        /// false.
        /// </summary>
        private bool RecordPreviousFramePosition;

        protected override Animator SkinnedMeshAnimator => AnimatedCitizen.SkinnedMeshAnimator;

        public PCCitizen GetCitizen()
        {
            return Citizen;
        }

        private PCExecutorsManager ExecutorsManager => CapsuleSpawner.ExecutorsManager;

        /// <summary>
        /// Picks a random base-worker sprite from the citizen's tribe, or null when the command's
        /// position manager is not a citizen position manager.
        /// </summary>
        protected override Sprite GetSpriteToSet()
        {
            if (!(Command.PositionManager is PCCitizenPositionManager citizenPositionManager))
            {
                return null;
            }

            return citizenPositionManager.Citizen.Tribe.Asset.BaseWorkersSprites.GetRandomElement();
        }


        public bool ReachedAnimationPoint => _ReachedAnimationPoint;

        /// <summary>
        /// Returns the shallow water level while the vehicle is active or about to activate, and
        /// the deep water level otherwise.
        /// </summary>
        protected override float MinimumSinkIntoWaterHeight
        {
            get
            {
                if (IsVehicleActive || ShouldVehicleActivate)
                {
                    return TerrainGridController.WaterManager.ShallowWaterLevel;
                }

                return TerrainGridController.WaterManager.DeepWaterLevel;
            }
        }

        /// <summary>
        /// Initialize can run again on a capsule that already has a citizen, so the earlier
        /// citizen's death handler is removed first.
        /// </summary>
        public override void Initialize(CapsuleSpawner capsuleSpawner, PCAbstractPositionChangeCommand command)
        {
            if (Citizen != null)
            {
                Citizen.EventDeath -= OnCitizenDeath;
            }

            Citizen = (command.Order as PCCitizenPositionChangeOrder)?.Citizen;
            Citizen.EventDeath += OnCitizenDeath;


            // Applied before base initialization, so the capsule starts out facing the way the
            // citizen last faced.
            transform.rotation = Citizen.LastWorldRotation;

            base.Initialize(capsuleSpawner, command);

            TerrainGridSelectionController.StructureSelectedEvent += CheckSelectedStructureAndAddBillboard;
            TerrainGridSelectionController.StructureDeselectedEvent += HandleStructureDeselected;

            // Takes the first executor whose citizen is this one. Only non-default animation types
            // subscribe to request completion, because only they need the working pose.
            foreach (var executor in ExecutorsManager.Executors)
            {
                if (executor.Citizen == GetCitizen())
                {
                    Executor = executor;
                    if (Executor.AnimationType == PCLogisticRequestExecutor.EAnimationType.deafult)
                    {
                        break;
                    }

                    Executor.EventRequestCompleted += OnReachedAnimatedRequestPoint;
                    break;
                }
            }

            // Copies the group offset flag from the position manager; Dispose clears it in both
            // places.
            IncreaseOffset = Citizen.PositionManager.IncreaseOffsetForGroup;

            // With any heatmap view other than None, need markers take priority over the
            // selected-structure resource marker.
            if (CapsuleSpawner.WorldViewController.HeatmapController.CurrentHeatmapViewType !=
                PCHeatmapController.EHeatmapViewType.None)
            {
                RefreshIssuesBillboards();
            }
            else
            {
                CheckCurrentlySelectedStructureAndAddBillboard();
            }

            // Removing before adding keeps a re-initialized capsule from being subscribed twice.
            CapsuleSpawner.WorldViewController.HeatmapController.EventSelectionChanged -= RefreshIssuesBillboards;
            CapsuleSpawner.WorldViewController.HeatmapController.EventSelectionChanged += RefreshIssuesBillboards;
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes itself, then fixes the animation speed at 1 and
        /// locks it. It plays "ShootingFlare" for resource requests and "GatheringOnKnees" for any
        /// other non-default type.
        /// </summary>
        private void OnReachedAnimatedRequestPoint(PCLogisticRequestExecutor executor)
        {
            Executor.EventRequestCompleted -= OnReachedAnimatedRequestPoint;
            AnimationSpeed = 1f;
            LockAnimationSpeed = true;
            SetAnimatorState(
                Executor.AnimationType == PCLogisticRequestExecutor.EAnimationType.resource
                    ? "ShootingFlare"
                    : "GatheringOnKnees");
            _ReachedAnimationPoint = true;
        }

        /// <summary>
        /// When the executor has an animated request that is still incomplete, base completion is
        /// skipped so the working pose stays on screen. The capsule instead waits for the citizen's
        /// next starting position change, then for that command to start, and then disposes.
        /// </summary>
        protected override void OnCommandCompleted()
        {
            if (Executor && Executor.AnimationType != PCLogisticRequestExecutor.EAnimationType.deafult &&
                !Executor.WasRequestCompleted)
            {
                Citizen.PositionManager.EventNonSerializedStartingPositionChange +=
                    OnAnimatedRequestStartingPosChanges;
                return;
            }

            base.OnCommandCompleted();
        }

        private void OnCitizenDeath(PCCitizen citizen)
        {
            Dispose();
        }

        /// <summary>
        /// Second step of the deferred completion. It subscribes to the new command's start, so the
        /// capsule disappears only once the citizen actually sets off again.
        /// </summary>
        private void OnAnimatedRequestStartingPosChanges(PCAbstractPositionChangeOrder obj)
        {
            Citizen.PositionManager.EventNonSerializedStartingPositionChange -=
                OnAnimatedRequestStartingPosChanges;
            Citizen.PositionManager.PositionChangeCommand.EventStarted +=
                UnsubscribeFromAnimatedRequestPositionChangeCommand;
        }

        private void UnsubscribeFromAnimatedRequestPositionChangeCommand(PCAbstractPositionChangeCommand command)
        {
            // The position manager may no longer hold a command by now, so the unsubscribe is
            // guarded; Dispose runs either way.
            if (Citizen.PositionManager.PositionChangeCommand != null)
            {
                Citizen.PositionManager.PositionChangeCommand.EventStarted -=
                    UnsubscribeFromAnimatedRequestPositionChangeCommand;
            }

            Dispose();
        }

        /// <summary>
        /// The animated citizen must be initialized first, because its visual instance becomes
        /// DefaultVisualization before base.InitializeVisuals runs.
        /// </summary>
        protected override void InitializeVisuals()
        {
            AnimatedCitizen.Initialize(CapsuleSpawner, this, Citizen);
            DefaultVisualization = AnimatedCitizen.CitizenVisualInstance.gameObject;
            BoatRandomizer.ActivateRandomPrefabWithSeed(Citizen.ID);

            AnimatedCitizen.AddToRenderersHolder(RenderersHolder);

            base.InitializeVisuals();
        }


        protected override void RefreshRenderers(GameObject visualization)
        {
            base.RefreshRenderers(visualization);

            AnimatedCitizen.OnRenderersRefreshed();
        }

        /// <summary>
        /// Runs after base handling. It snaps the transform to the citizen's stored world position
        /// and rotation, unless that position is zero (never recorded), so a new command continues
        /// from where the citizen was last shown.
        /// </summary>
        protected override void OnNewCommandAssigned()
        {
            base.OnNewCommandAssigned();
            var currentCitizen = Citizen;
            if (currentCitizen && currentCitizen.LastWorldPosition.IsNotZero())
            {
                transform.position = currentCitizen.LastWorldPosition;
                transform.rotation = currentCitizen.LastWorldRotation;
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // Runs after the base LateUpdate, so any delayed animator trigger fires once that
            // frame's movement has been applied.
            AnimatedCitizen.TrySetDelayedTriggerIfNeeded();
        }

        /// <summary>
        /// Makes the current visualization visible every call. It returns false without moving
        /// while the command is delayed or when the base reports no update. Otherwise it updates
        /// the animation, telling it whether the skinned-mesh object is the one currently shown.
        /// </summary>
        protected override bool UpdatePosition()
        {
            RecordPreviousFramePosition = true;
            if (CurrentVisualization)
            {
                SetGameObjectVisibility(CurrentVisualization, true);
            }

            if (Citizen.PositionManager.PositionChangeCommand.IsDelayed)
            {
                RecordPreviousFramePosition = false;
                return false;
            }

            if (!base.UpdatePosition())
            {
                RecordPreviousFramePosition = false;
                return false;
            }

            AnimatedCitizen.UpdateAnimationIfPositionWasChanged(
                CurrentVisualization == SkinnedMeshAnimator.gameObject);
            RecordPreviousFramePosition = false;
            return true;
        }

        /// <summary>
        /// isItWalkingState is ignored; every state is passed straight to the animated citizen.
        /// </summary>
        protected override bool SetAnimatorState(string newState, bool isItWalkingState = false)
        {
            return AnimatedCitizen.SetAnimatorState(newState);
        }

        protected override void SetPosition(Vector3 position, bool fixHeight = true, bool allowFreeFalling = true)
        {
            base.SetPosition(position, fixHeight, allowFreeFalling);
        }

        /// <summary>
        /// Writes the resulting transform back to the citizen; OnNewCommandAssigned and Initialize
        /// read these values to place and orient the next capsule.
        /// </summary>
        protected override void SetTransformPosition(Vector3 targetTransformPosition)
        {
            base.SetTransformPosition(targetTransformPosition);

            if (Citizen)
            {
                Citizen.LastWorldPosition = base.transform.position;
                Citizen.LastWorldRotation = base.transform.rotation;
            }
        }

        /// <summary>
        /// Stores rotation-only changes as well, so LastWorldRotation stays current even when the
        /// position does not change.
        /// </summary>
        protected override void SetTransformRotation(Quaternion rotation)
        {
            base.SetTransformRotation(rotation);

            if (Citizen)
            {
                Citizen.LastWorldRotation = base.transform.rotation;
            }
        }


        /// <summary>
        /// Needs an executor with an active request. It tests the selected structure against the
        /// executor's current tile, then the request path's source, then its destination, and stops
        /// at the first match. For example, selecting the destination warehouse fails the first two
        /// checks and matches on the third.
        /// </summary>
        private void CheckSelectedStructureAndAddBillboard(PCStructureInstance structureInstance)
        {
            if (!Executor || !Executor.RequestExecuteCommand ||
                !Executor.RequestExecuteCommand.GetRequest())
            {
                return;
            }

            PCTerrainGridTile executorCurrentTile = Executor.ExecutorBase.LogisticPoint.Tile;

            if (CheckStructureOnTileAndAddBillboard(executorCurrentTile,
                    structureInstance))
            {
                return;
            }

            PCLogisticRequest request = Executor.RequestExecuteCommand.GetRequest();

            if (!request.LogisticPath)
            {
                return;
            }

            PCLogisticPoint sourceLogisticPoint = request.LogisticPath.GetSource();

            if (sourceLogisticPoint && CheckStructureOnTileAndAddBillboard(sourceLogisticPoint.Tile,
                    structureInstance))
            {
                return;
            }

            PCLogisticPoint destinationLogisticPoint = request.LogisticPath.GetDestination();

            if (destinationLogisticPoint)
            {
                CheckStructureOnTileAndAddBillboard(destinationLogisticPoint.Tile,
                    structureInstance);
            }
        }

        /// <summary>
        /// Entry point used when no selection event has fired, such as at initialization or when
        /// the default view is shown again: it reuses whatever structure is already selected.
        /// </summary>
        private void CheckCurrentlySelectedStructureAndAddBillboard()
        {
            var selectedViewBase = TerrainGridSelectionController.SelectedViewBase;
            if (!selectedViewBase)
            {
                return;
            }

            var structureInstance = selectedViewBase.GetAsStructureInstanceIfExist();
            if (structureInstance)
            {
                CheckSelectedStructureAndAddBillboard(structureInstance);
            }
        }


        /// <summary>
        /// Returns true whenever the tile holds exactly this structure, even if the billboard is
        /// not added because the request is not a resource request. That stops the caller from
        /// checking further tiles.
        /// </summary>
        private bool CheckStructureOnTileAndAddBillboard(PCTerrainGridTile tile, PCStructureInstance structureInstance)
        {
            if (tile.TryGetStructure(out PCStructureInstance structureOnEndTile) &&
                structureOnEndTile == structureInstance)
            {
                AddResourceRequestBillboardIfExecutingResourceRequest();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Under any heatmap view the billboards belong to the needs display, so deselecting a
        /// structure leaves them in place.
        /// </summary>
        private void HandleStructureDeselected(PCStructureInstance a)
        {
            if (CapsuleSpawner.WorldViewController.HeatmapController.CurrentHeatmapViewType !=
                PCHeatmapController.EHeatmapViewType.None)
            {
                return;
            }

            RemoveBillboards();
        }

        protected override void OnDefaultViewShow()
        {
            base.OnDefaultViewShow();
            CheckCurrentlySelectedStructureAndAddBillboard();
        }

        private void AddResourceRequestBillboardIfExecutingResourceRequest()
        {
            if (Executor && Executor.RequestExecuteCommand)
            {
                if (Executor.RequestExecuteCommand.GetRequest() is PCLogisticRequestResource resourceRequest)
                {
                    AddResourceRequestBillboard(resourceRequest);
                }
            }
        }

        /// <summary>
        /// Shown only while the default view is active and the executing amount is positive. For
        /// example, 12 units in transit show "12" next to the resource icon, raised 1.7 units above
        /// the capsule.
        /// </summary>
        private void AddResourceRequestBillboard(
            PCLogisticRequestResource resourceRequest)
        {
            if (DefaultView.IsActiveView() &&
                resourceRequest.ExecutingAmount > 0)
            {
                Billboards.AddOrRefreshBillboard(
                    type: EBillboardType.Information,
                    text: resourceRequest.ExecutingAmount.ToString(),
                    icon: resourceRequest.Resource.Icon,
                    color: new Color(0f, 0f, 0f, 0.6f),
                    overrideAlpha: 1f,
                    isDepositBillboard: true,
                    isWarningBillboard: false,
                    activeRotator: false,
                    referenceObject: null,
                    bottomText: "",
                    forceOverrideIconColor: false,
                    bgStyle: EBillboardBackgroundStyle.SquareBgEnabled,
                    fillerStyle: ERootBillboardFillerStyle.NoFiller,
                    miniIconColor: null
                ).AdditionalVerticalOffset = 1.7f;
            }
        }

        /// <summary>
        /// Destroyed Unity objects evaluate as false, so the selection controller is checked before
        /// its events are unsubscribed.
        /// </summary>
        protected override void OnDestroy()
        {
            if (Citizen != null)
            {
                Citizen.EventDeath -= OnCitizenDeath;
            }

            AnimatedCitizen.OnDestroy();

            if (TerrainGridSelectionController)
            {
                TerrainGridSelectionController.StructureSelectedEvent -= CheckSelectedStructureAndAddBillboard;
                TerrainGridSelectionController.StructureDeselectedEvent -= HandleStructureDeselected;
            }

            Citizen = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Always clears billboards first. With no heatmap view it falls back to the
        /// selected-structure marker. With the needs filter it needs a selected category, and when
        /// specific tribes are selected it needs this citizen's tribe to be one of them. It then
        /// adds one icon per active status in that category. Any other heatmap type leaves the
        /// billboards empty.
        /// </summary>
        private void RefreshIssuesBillboards()
        {
            RemoveBillboards();

            if (CapsuleSpawner.WorldViewController.HeatmapController.CurrentHeatmapViewType ==
                PCHeatmapController.EHeatmapViewType.None)
            {
                CheckCurrentlySelectedStructureAndAddBillboard();
                return;
            }

            if (CapsuleSpawner.WorldViewController.HeatmapController.CurrentHeatmapViewType ==
                PCHeatmapController.EHeatmapViewType.NeedsFilter)
            {
                var selectedCategory = CapsuleSpawner.WorldViewController.HeatmapController.SelectedNeedsType;

                if (!selectedCategory)
                {
                    return;
                }

                if (CapsuleSpawner.WorldViewController.HeatmapController.GetSelectedActiveTribesForNeeds().Count > 0 &&
                    !CapsuleSpawner.WorldViewController.HeatmapController.GetSelectedActiveTribesForNeeds()
                        .Contains(this.Citizen.Tribe))
                {
                    return;
                }

                foreach (var status in Citizen.StatusManager.ActiveStatusesFilteredByTiersAvailability)
                {
                    if (status.CategoryAsset != selectedCategory)
                    {
                        continue;
                    }

                    Billboards.AddOrRefreshBillboard(
                        type: EBillboardType.Information,
                        text: "",
                        icon: status.Asset.GetIcon,
                        color: Color.white,
                        overrideAlpha: 1f,
                        isDepositBillboard: true,
                        isWarningBillboard: false,
                        activeRotator: false,
                        referenceObject: null,
                        bottomText: "",
                        forceOverrideIconColor: false,
                        bgStyle: EBillboardBackgroundStyle.DefaultBgEnabled,
                        fillerStyle: ERootBillboardFillerStyle.NoFiller,
                        backgroundColor: PCBillboards.NeedIconBackgroundColor,
                        overrideIconScale: 1f,
                        miniIconColor: CapsuleSpawner.NeedsDataManager.StatusAssetSet.GetProblemTierColor(status.Asset)
                    ).AdditionalVerticalOffset = 1.7f;
                }
            }
        }

        /// <summary>
        /// Clears the group offset flag on both the capsule and the position manager, and drops the
        /// heatmap and executor subscriptions, before the base disposal.
        /// </summary>
        protected override void Dispose()
        {
            IncreaseOffset = false;
            Citizen.PositionManager.IncreaseOffsetForGroup = false;
            CapsuleSpawner.WorldViewController.HeatmapController.EventSelectionChanged -= RefreshIssuesBillboards;
            if (Executor)
            {
                Executor.EventRequestCompleted -= OnReachedAnimatedRequestPoint;
            }
            base.Dispose();
        }
    }
}
