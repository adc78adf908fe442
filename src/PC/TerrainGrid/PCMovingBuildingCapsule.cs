/*
 * Shows a moving building in transit as either its building visual or a group of animated
 * travelers under a generated "Travelers" root, which serves as the default visualization. Each
 * traveler gets its own animated citizen, and animator states and position updates are passed to
 * all of them. Movement writes the capsule position to the building instance and each traveler's
 * world position to that traveler. Rotation eases toward the direction of travel along a curve.
 * Billboards show a rations warning with no heatmap, or need-status counts across travelers and
 * workforce under the needs heatmap.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PC.Buildings;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Logistics;
using PC.Positions;
using PC.UI;
using PC.WorldView;
using UnityEngine;

namespace PC.TerrainGrid
{
    public class PCMovingBuildingCapsule : AStarCapsule, IWorldPointForUIProvider
    {
        private PCMovingBuildingInstance MovingBuildingInstance;
        private Transform WorldPointForUI;
        public const string BackpackPropName = "backpack";
        /// <summary>
        /// Filled in InitializeVisuals in the same order as Travelers; the first entry's animator
        /// serves as SkinnedMeshAnimator.
        /// </summary>
        private readonly List<PCAstarCapsuleCitizen> AnimatedCitizens = new List<PCAstarCapsuleCitizen>();

        /// <summary>
        /// Maps rotation progress from 0 to 1 onto the interpolation factor between the starting
        /// and target rotation.
        /// </summary>
        [SerializeField] private AnimationCurve RotationCurve;

        /// <summary>
        /// Seconds a full turn takes. Progress advances by Time.deltaTime / RotationTime each
        /// frame.
        /// </summary>
        [SerializeField] private float RotationTime;

        /// <summary>
        /// Last horizontal travel direction; when it changes, a new turn begins.
        /// </summary>
        private Vector3 CurrentTargetDirection;

        private Quaternion StartingRotation;

        private Quaternion TargetRotation;

        private float CurrentCurveProgressPercent;

        public override GameObject DefaultChildRoot => DefaultVisualization;

        public PCMovingBuildingInstance GetMovingBuildingInstance => MovingBuildingInstance;
        private IReadOnlyList<PCCitizen> Citizens => MovingBuildingInstance.Travelers;

        /// <summary>
        /// Returns the first traveler, or null when there are none.
        /// </summary>
        public PCCitizen GetCitizen()
        {
            return Citizens.FirstOrDefault();
        }

        protected override Animator SkinnedMeshAnimator => AnimatedCitizens.FirstOrDefault()?.SkinnedMeshAnimator;

        protected override bool CanDeactivateDefaultVisualization => true;

        protected override float MinimumSinkIntoWaterHeight => TerrainGridController.WaterManager.ShallowWaterLevel;

        /// <summary>
        /// If the command begins on the tile that is currently selected, the selection and the
        /// camera switch to follow this capsule, and the camera jumps there without animating.
        /// </summary>
        public override void Initialize(CapsuleSpawner capsuleSpawner, PCAbstractPositionChangeCommand command)
        {
            BaseInitialize(capsuleSpawner);
            if (command is PCMovingBuildingPositionChangeCommand positionChangeCommand)
            {
                var movingBuildingPositionManager =
                    positionChangeCommand.PositionManager as PCMovingBuildingPositionManager;
                MovingBuildingInstance = movingBuildingPositionManager.MovingBuildingInstance;

                if (SelectionController.GetCurrentSelectedTile() != null &&
                    positionChangeCommand.PositionManager.TilePosIndex ==
                    SelectionController.GetCurrentSelectedTile().GetLogisticPosition())
                {
                    SelectionController.SetSelectedTransform(transform);
                    TerrainGridController.Get_Main_RTS_Camera.SetTarget(transform, lockInput: false,
                        canBeOverwrite: false, instantJumpWithoutAnim: true);
                }
            }

            base.Initialize(capsuleSpawner, command);
            if (MovingBuildingInstance)
            {
                RefreshBillboards();
                // Removing before adding keeps repeated initialization from registering the
                // handler twice.
                CapsuleSpawner.WorldViewController.HeatmapController.EventSelectionChanged -= RefreshBillboards;
                CapsuleSpawner.WorldViewController.HeatmapController.EventSelectionChanged += RefreshBillboards;
            }
        }

        private void RefreshBillboards()
        {
            if (!MovingBuildingInstance)
            {
                return;
            }

            RemoveBillboards();

            if (CapsuleSpawner.WorldViewController.HeatmapController.CurrentHeatmapViewType ==
                PCHeatmapController.EHeatmapViewType.None)
            {
                ShowRationsWarningBillboard();
            }
            else
            {
                ShowStatusBillboard();
            }
        }


        /// <summary>
        /// Warns only for buildings without a storage function whose day rations are below the
        /// default RationWarningAmount.
        /// </summary>
        private void ShowRationsWarningBillboard()
        {
            if (!MovingBuildingInstance.Building.ContainsFunctionOfType(
                    PCDataBuildingsModesTuple.EFunctionType.hasStorage) &&
                MovingBuildingInstance.DayRations < Defaults.Data.RationWarningAmount)
            {
                Billboards.RefreshWarningStructureStateBillboard(
                    PCStructureStateData.StructureState.NotEnoughRations);
            }
        }


        /// <summary>
        /// Counts matching statuses per status key across travelers and the primary workforce, so
        /// one billboard per key shows the total. For example, two travelers and one worker with
        /// the same key in the selected category produce a single billboard reading "3".
        /// </summary>
        private void ShowStatusBillboard()
        {
            if (CapsuleSpawner.WorldViewController.HeatmapController.CurrentHeatmapViewType !=
                PCHeatmapController.EHeatmapViewType.NeedsFilter)
            {
                return;
            }

            var selectedCategory = CapsuleSpawner.WorldViewController.HeatmapController.SelectedNeedsType;

            if (!selectedCategory)
            {
                return;
            }

            var selectedTribes = CapsuleSpawner.WorldViewController.HeatmapController.GetSelectedActiveTribesForNeeds();

            var statusCount = new Dictionary<PCCitizenStatusInstance, int>();

            void CountCitizensWithStatus(IReadOnlyList<PCCitizen> citizensToCheck,
                List<PCCitizenTribe> selectedTribes)
            {
                foreach (var citizen in citizensToCheck)
                {
                    // An empty tribe selection means that citizens of every tribe are counted.
                    if (selectedTribes.Count <= 0 ||
                        CapsuleSpawner.WorldViewController.HeatmapController.GetSelectedActiveTribesForNeeds()
                            .Contains(citizen.Tribe))
                    {
                        foreach (var status in citizen.StatusManager.ActiveStatusesFilteredByTiersAvailability)
                        {
                            if (status.CategoryAsset != selectedCategory)
                            {
                                continue;
                            }

                            if (statusCount.ContainsKey(status))
                            {
                                statusCount[status]++;
                            }
                            else
                            {
                                statusCount[status] = 1;
                            }
                        }
                    }
                }
            }

            CountCitizensWithStatus(MovingBuildingInstance.Travelers, selectedTribes);
            CountCitizensWithStatus(MovingBuildingInstance.GetPrimaryWorkforce().WorkingCitizens, selectedTribes);


            foreach (var kvp in statusCount)
            {
                var status = kvp.Key;
                var count = kvp.Value;

                Billboards.AddOrRefreshBillboard(
                    type: EBillboardType.Information,
                    text: count.ToString(),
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

        /// <summary>
        /// The root is parented without keeping its world position, so it sits at the capsule's
        /// origin and moves with it.
        /// </summary>
        protected override void InitializeVisuals()
        {
            DefaultVisualization = new GameObject("Travelers");
            DefaultVisualization.transform.SetParent(transform, false);
            foreach (var citizen in Citizens)
            {
                var animatedCitizen = new PCAstarCapsuleCitizen();
                animatedCitizen.Initialize(CapsuleSpawner, this, citizen);
                animatedCitizen.AddToRenderersHolder(RenderersHolder);
                AnimatedCitizens.Add(animatedCitizen);
            }

            base.InitializeVisuals();
        }

        protected override void RefreshRenderers(GameObject visualization)
        {
            base.RefreshRenderers(visualization);

            // The backpack prop is visible only while the building is neither under construction
            // nor stopped.
            var playAnim = !MovingBuildingInstance.IsDuringConstruction && !MovingBuildingInstance.IsDuringStop;


            foreach (var acitizen in AnimatedCitizens)
            {
                acitizen.OnRenderersRefreshed();
                acitizen.CitizenVisualInstance.SetCitizenPropVisible(BackpackPropName, playAnim);
            }
        }

        protected override bool UpdatePosition()
        {
            if (MovingBuildingInstance.PositionManager.PositionChangeCommand.IsDelayed)
            {
                return false;
            }

            if (!base.UpdatePosition())
            {
                return false;
            }

            foreach (var animatedCitizen in AnimatedCitizens)
            {
                // Citizens update their animation only while the travelers view is shown rather
                // than the building.
                animatedCitizen.UpdateAnimationIfPositionWasChanged(!IsBuildingVisible);
            }
            return true;
        }

        /// <summary>
        /// Only the horizontal direction counts, so slopes do not start a new turn. A change
        /// restarts the ease from the current rotation. For example, with RotationTime 0.5 at 60
        /// frames per second, progress rises by about 0.033 per frame and the turn lasts about 30
        /// frames.
        /// </summary>
        protected override void UpdateRotation()
        {
            Vector3 currentTargetDirection = PrevToNextVector;
            currentTargetDirection.y = 0f;
            if (currentTargetDirection != CurrentTargetDirection)
            {
                CurrentTargetDirection = currentTargetDirection;
                StartingRotation = transform.rotation;
                TargetRotation = Quaternion.LookRotation(CurrentTargetDirection, Vector3.up);
                CurrentCurveProgressPercent = 0f;
            }

            if (CurrentCurveProgressPercent <= 1f)
            {
                float percent = RotationCurve.Evaluate(CurrentCurveProgressPercent);
                SetTransformRotation(Quaternion.Lerp(StartingRotation, TargetRotation, percent));
                CurrentCurveProgressPercent += Time.deltaTime / RotationTime;
                WasFirstRotation = true;
            }
        }

        public bool IsBuildingVisible =>
            CurrentVisualization != DefaultVisualization;

        /// <summary>
        /// Every animated citizen gets the same state; walking state is ignored and the result is
        /// always true.
        /// </summary>
        protected override bool SetAnimatorState(string newState, bool isItWalkingState = false)
        {
            foreach (var animatedCitizen in AnimatedCitizens)
            {
                animatedCitizen.SetAnimatorState(newState);
            }
            return true;
        }

        /// <summary>
        /// Each traveler's local position moves part of the way toward its PositionOffset: with
        /// TickDeltaTime 0.1, each call closes 10% of the remaining gap. The traveler's world
        /// transform is then stored on its citizen.
        /// </summary>
        protected override void SetPosition(Vector3 position, bool fixHeight = true, bool allowFreeFalling = true)
        {
            base.SetPosition(position, fixHeight, allowFreeFalling);

            if (MovingBuildingInstance)
            {
                MovingBuildingInstance.VisualPosition = transform.position;
            }

            foreach (var acitizen in AnimatedCitizens)
            {
                var animatedCitizen = acitizen.CitizenVisualInstance.transform;
                var previousPosition = animatedCitizen.localPosition;
                animatedCitizen.localPosition =
                    Vector3.Lerp(previousPosition, acitizen.PositionOffset, TimeManager.TickDeltaTime);

                var citizen = acitizen.GetCitizen();
                if (citizen)
                {
                    citizen.LastWorldPosition = acitizen.CitizenVisualInstance.transform.position;
                    citizen.LastWorldRotation = acitizen.CitizenVisualInstance.transform.rotation;
                }
            }
        }

        /// <summary>
        /// If this capsule was the selected transform, selection moves to the structure under its
        /// final position.
        /// </summary>
        protected override void OnCommandCompleted()
        {
            if (SelectionController.SelectedTransform == transform)
            {
                Deselect();
                SelectionController.SelectStructure(Command.PositionManager.TryGetStructureInstanceUnder());
            }

            base.OnCommandCompleted();
        }

        [CanBeNull]
        public Transform ProvideWorldPointForUI()
        {
            return transform;
        }

        /// <summary>
        /// Each link in the chain is checked because it may already be destroyed while the capsule
        /// is being torn down.
        /// </summary>
        protected override void OnDestroy()
        {
            if (CapsuleSpawner && CapsuleSpawner.WorldViewController &&
                CapsuleSpawner.WorldViewController.HeatmapController)
            {
                CapsuleSpawner.WorldViewController.HeatmapController.EventSelectionChanged -= RefreshBillboards;
            }

            foreach (var animatedCitizen in AnimatedCitizens)
            {
                animatedCitizen.OnDestroy();
            }


            base.OnDestroy();
        }
    }
}
