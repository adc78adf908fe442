/*
 * Animates a citizen that rides on an A* path capsule. Initialize links it to its parent capsule
 * and derives a fixed random position offset for it. The parent owns movement, speed and climbing,
 * and this class only reads them. On each call, UpdateAnimationIfPositionWasChanged picks one
 * animation state from the capsule's situation, eases the model's local rotation and position
 * toward targets and matches the animator speed. The held resource comes from the logistic command
 * of the capsule's current order.
 */
using PC.Citizens;
using PC.Logistics;
using PC.Positions;
using PC.UI;
using UnityEngine;

namespace PC.TerrainGrid
{
    public class PCAstarCapsuleCitizen : PCAnimatedCitizen
    {
        /// <summary>
        /// Set in Initialize before BaseInitialize runs; every forwarding property below reads
        /// through it.
        /// </summary>
        private AStarCapsule ParentCapsule;

        private PCAbstractPositionChangeCommand Command => ParentCapsule.GetCommand();

        public override PCLogisticRequestExecutor GetExecutor() => ParentCapsule.GetExecutor();

        protected override float AnimationSpeedMultiplier => ParentCapsule.AnimationSpeedMultiplier;

        private float AnimationSpeed => ParentCapsule.AnimationSpeed;

        private float PathCostWalkFastThreshold => ParentCapsule.PathCostWalkFastThreshold;
        private float PathCostRunThreshold => ParentCapsule.PathCostRunThreshold;

        private bool IsInsideVehicle => ParentCapsule.IsVehicleActive;
        private AStartCapsuleClimbing ClimbingController => ParentCapsule.ClimbingController;

        public Vector3 PositionOffset { get; private set; } = Vector3.zero;

        public void Initialize(CapsuleSpawner capsuleSpawner, AStarCapsule parentCapsule,
            PCCitizen citizen)
        {
            ParentCapsule = parentCapsule;
            BaseInitialize(capsuleSpawner, ParentCapsule.DefaultChildRoot, citizen);
            
            // Seeding with the instance ID gives each citizen a repeatable offset. For example,
            // with UnitsPerTile 1 and a circle sample of (0.5, -0.25), the offset is (2, 0, -1),
            // which lies within four tiles of the capsule on the ground plane.
            Random.InitState(citizen.GetInstanceID());

            Vector2 insideUnitCircle = Random.insideUnitCircle;
            Vector3 newPosition = Vector3.zero;
            newPosition.x = insideUnitCircle.x * TerrainGridController.UnitsPerTile * 4;
            newPosition.z = insideUnitCircle.y * TerrainGridController.UnitsPerTile * 4;

            PositionOffset = newPosition;
        }

        public void UpdateAnimationIfPositionWasChanged(bool canWalk)
        {
            if (!SkinnedMeshAnimator || !SkinnedMeshAnimator.gameObject.activeInHierarchy)
                return;

            // The backpack follows DuringHoldingResources, as set when the held resource was last
            // updated.
            CitizenVisualInstance.SetCitizenPropVisible("backpack", DuringHoldingResources);

            // Clamping keeps the division below away from zero and caps the animator speed at 100.
            float animationSpeed = Mathf.Clamp(AnimationSpeed, 0.01f, 100f);

            string newAnimationState = "";
            // Moving building capsules never use the boat visuals, even with an active vehicle.
            bool isInVehicle = IsInsideVehicle && ParentCapsule is not PCMovingBuildingCapsule;

            if (!canWalk)
            {
                newAnimationState = isInVehicle
                    ? BoatSwimmingAnimationName
                    : IdleAnimationName;

                // Standing states always play at normal speed.
                animationSpeed = 1f;
            }
            else
            {
                // A lower ratio means faster movement. For example, a multiplier of 1 and a speed
                // of 2 give 0.5. With a run threshold of 0.6 that picks FreeRun; with a speed of 1
                // the ratio is 1, which picks FreeWalk when both thresholds are at or below 1.
                float currentSpeedMultiplier = AnimationSpeedMultiplier / animationSpeed;
                bool isInWalkFastSpeed = currentSpeedMultiplier < PathCostWalkFastThreshold;
                bool isInRunSpeed = currentSpeedMultiplier < PathCostRunThreshold;

                // The branch order sets the priority: animation point, then climbing, then shallow
                // water, then speed-based walking.
                if (ParentCapsule is PCCitizenAstarCapsule pcCitizenAstarCapsule &&
                    pcCitizenAstarCapsule.ReachedAnimationPoint)
                {
                    // A resource executor plays the flare shot, and every other type plays
                    // kneeling gathering.
                    newAnimationState = pcCitizenAstarCapsule.GetExecutor().AnimationType ==
                                        PCLogisticRequestExecutor.EAnimationType.resource
                        ? ShootingFlareAnimationName
                        : GatheringOnKneesAnimationName;
                }
                else if (!isInVehicle && (ClimbingController.IsClimbing ||
                         ClimbingController.ShouldFinishClimbing))
                {
                    if (ClimbingController.IsGoingDown)
                    {
                        newAnimationState = DownClimbingAnimationName;
                    }
                    else
                    {
                        newAnimationState = ClimbingController.ShouldFinishClimbing
                            ? ClimbingUpFinishAnimationName
                            : ClimbingAnimationName;
                    }
                }
                else if (!isInVehicle && ParentCapsule.CurrentVisualTravelTile != null && 
                         ParentCapsule.CurrentVisualTravelTile.IsShallowWater() &&
                         ParentCapsule.TargetVisualPosition.y <
                         0.5f * (TerrainGridController.WaterManager.DeepWaterLevel +
                                 TerrainGridController.WaterManager.ShallowWaterLevel))
                {
                    newAnimationState = FreeWaterWalkAnimationName;
                }
                else
                {
                    newAnimationState = isInRunSpeed
                        ? FreeRunAnimationName
                        : isInWalkFastSpeed
                            ? FreeWalkFastAnimationName
                            : FreeWalkAnimationName;
                }
            }

            // The rotation boost is applied only on the call where climbing starts or stops.
            // Starting uses 20 on a ladder and 3 otherwise; stopping uses 3.
            if (ClimbingController.WasClimbing && !ClimbingController.IsClimbing)
            {
                ParentCapsule.SetRotationSpeedUp(3);
            }
            else if (!ClimbingController.WasClimbing && ClimbingController.IsClimbing)
            {
                ParentCapsule.SetRotationSpeedUp(ParentCapsule.IsOnLadder
                    ? 20
                    : 3.0f);
            }

            // The defaults ease the model back to neutral. A vehicle turns it 180 degrees around
            // y, and climbing shifts it 0.22 units along local -z.
            Quaternion newRotation = Quaternion.identity;
            Vector3 newPosition = Vector3.zero;

            if (isInVehicle)
            {
                newRotation = Quaternion.Euler(0, 180, 0);
            }
            else if (ClimbingController.IsClimbing)
            {
                newPosition = new Vector3(0, 0, -0.22f);
            }

            // Faster capsules turn the model faster. Scaling by the tick delta ties the easing to
            // game time.
            float updateSpeed = 0.1f + 10 * AnimationSpeed;

            SkinnedMeshAnimator.transform.localRotation = Quaternion.Slerp(SkinnedMeshAnimator.transform.localRotation,
                newRotation, updateSpeed * TimeManager.TickDeltaTime);


            SkinnedMeshAnimator.transform.localPosition = Vector3.Lerp(SkinnedMeshAnimator.transform.localPosition,
                newPosition, 5f * TimeManager.TickDeltaTime);

            // Compares the animator's actual layer-0 state rather than CurrentAnimatorState. The
            // boat props are synced whenever the two differ.
            if (!SkinnedMeshAnimator.GetCurrentAnimatorStateInfo(0).IsName(newAnimationState))
            {
                CitizenVisualInstance.ChangeAnimationAssociatedPropsActivity(BoatSwimmingAnimationName,
                    isInVehicle);

                SetAnimatorState(newAnimationState);
            }
            else if (!WasFirstAnimatorUpdate)
            {
                Random.InitState(Citizen.GetInstanceID());
                SkinnedMeshAnimator.Update(Random.Range(1f, 10f));
                WasFirstAnimatorUpdate = true;
            }

            // The speed is written only when it differs.
            if (SkinnedMeshAnimator.speed != animationSpeed)
            {
                SkinnedMeshAnimator.speed = animationSpeed;
            }
        }

        protected override PCResource GetCurrentResourceToHeld()
        {
            PCResource resourceToHeld = null;

            PCAbstractPositionChangeOrder currentOrder = Command?.Order;

            // With no order or no logistic command, nothing is carried.
            if (!currentOrder || !currentOrder.LogisticRequestExecuteCommand)
                return null;

            if (currentOrder.LogisticRequestExecuteCommand.ResourceFromOriginalRequest !=
                null)
            {
                resourceToHeld = currentOrder.LogisticRequestExecuteCommand.ResourceFromOriginalRequest;
            }

            return resourceToHeld;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
