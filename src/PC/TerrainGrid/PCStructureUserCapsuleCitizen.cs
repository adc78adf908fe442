/*
 * Chooses animator states for a citizen model that belongs to a structure user capsule. It decides
 * whether the model may start moving yet, which walk cycle to use, what to play just before
 * leaving, and what to play on arrival. Initialize must run first, because most methods read
 * ParentCapsule without a null check. The choice methods look at the citizen's workforce provider,
 * the building category and the current need command. They also set or clear IsCarryingSomething,
 * which later calls to CanMoveNow and GetProperWalkingAnimationId then read.
 */
using Junkhive.Audio;
using PC.Citizens;
using PC.UI;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace PC.TerrainGrid
{
    public class PCStructureUserCapsuleCitizen : PCAnimatedCitizen
    {
        /// <summary>
        /// Pool for the random idle at a need location; "Supervising" is also in WorkingAnimations.
        /// </summary>
        public static readonly string[] AtPlaceIdleAnimations = { "Talk", "Talk_2", "Talk_3", "Supervising", "Idle", "IdleSitOnGround", "Protesting", "Protesting_2", "Protesting_3" };
        /// <summary>
        /// Every entry starts with "Workout", which the arrival logic uses to keep an exercise that
        /// is already running.
        /// </summary>
        public static readonly string[] WorkoutGymAnimations = { "WorkoutGymBench", "WorkoutGymDumbbells", "WorkoutGymPushups", "WorkoutGymSitups", "WorkoutGymSnatch" };
        public static readonly string[] WorkingAnimations = { "WorkingStand", "WorkingOnKnees", "Supervising" };
        /// <summary>
        /// Category IDs are compared with string.Equals, so a match must be exact (ordinal,
        /// case-sensitive).
        /// </summary>
        public const string SurvivalBuildingCategoryId = "Survival";
        public const string DevelopmentBuildingCategoryId = "Development";
        public const string ExtractionBuildingCategoryId = "Extraction";
        public const string ProcessingBuildingCategoryId = "Processing";
        public const string WellBeingBuildingCategoryId = "Well Being";
        /// <summary>
        /// Matched as a prefix of the building asset's data ID, not as an exact ID.
        /// </summary>
        public const string ForesterBuildingId = "Forester";
        public const string WorkoutGymBenchAnimationName = "WorkoutGymBench";
        public const string WorkoutGymDumbbellsAnimationName = "WorkoutGymDumbbells";
        public const string WorkoutGymPushupsAnimationName = "WorkoutGymPushups";
        public const string WorkoutGymSitupsAnimationName = "WorkoutGymSitups";
        public const string WorkoutGymSnatchAnimationName = "WorkoutGymSnatch";
        /// <summary>
        /// These two states, plus the three carrying states from the base class, are the only ones
        /// in which a carrying citizen may start moving.
        /// </summary>
        public const string WalkingWithBucketsAnimationName = "WalkingWithBuckets";
        public const string WalkingWithWaterAnimationName = "WalkingWithWater";

        /// <summary>
        /// Stays null until Initialize assigns it.
        /// </summary>
        private PCStructureUserCapsule ParentCapsule = null;

        /// <summary>
        /// SafeIsUnityNull also catches a destroyed capsule, so an unset or destroyed parent gives
        /// normal speed (1).
        /// </summary>
        protected override float AnimationSpeedMultiplier => ParentCapsule.SafeIsUnityNull() ? 1f : ParentCapsule.AnimationSpeedMultiplier;

        /// <summary>
        /// parentCapsule must not be null, since its gameObject is passed on to BaseInitialize.
        /// </summary>
        public void Initialize(CapsuleSpawner capsuleSpawner, PCStructureUserCapsule parentCapsule, PCCitizen citizen)
        {
            ParentCapsule = parentCapsule;
            BaseInitialize(capsuleSpawner, ParentCapsule.gameObject, citizen);
        }

        /// <summary>
        /// A false result means the animator has not settled yet and the caller should ask again
        /// later. Without an animator, nothing blocks movement.
        /// </summary>
        public bool CanMoveNow(bool belongsToMovingBuilding = false)
        {
            if (!SkinnedMeshAnimator)
                return true;

            // If capusule is carrying something, it requires to get idle animation.
            if (IsCarryingSomething)
            {
                // Only base layer 0 is inspected.
                AnimatorStateInfo carryingAnimatorState = SkinnedMeshAnimator.GetCurrentAnimatorStateInfo(0);
                // Example: while CarryingLift is still playing, none of the five names match, so
                // the method returns false until the lift ends.
                if (!carryingAnimatorState.IsName(WalkingWithBucketsAnimationName) && !carryingAnimatorState.IsName(WalkingWithWaterAnimationName) &&
                    !carryingAnimatorState.IsName(CarryingIdleAnimationName) && !carryingAnimatorState.IsName(CarryingWalkAnimationName) && !carryingAnimatorState.IsName(CarryingWaterWalkAnimationName))
                    return false;
            }
            // The idle gate applies only while the capsule is stationary; a capsule already moving
            // always passes here.
            if (!ParentCapsule.IsDuringMove)
            {
                string idleAnimatorStateId = IdleAnimationName;

                if (IsCarryingSomething)
                    idleAnimatorStateId = CarryingIdleAnimationName;

                // If the capsule has an active animation node, idle is not forced and the method
                // returns true.
                if (!ParentCapsule.HasActiveAnimationNode)
                {
                    // The gate fails if the requested state is not idle, or if the animator has
                    // not reached idle yet. For a moving building the second check is skipped, so
                    // requesting idle is enough. After the request the method returns false, and a
                    // later call passes once the state matches.
                    if (CurrentAnimatorState != idleAnimatorStateId || (!belongsToMovingBuilding && !SkinnedMeshAnimator.GetCurrentAnimatorStateInfo(0).IsName(idleAnimatorStateId)))
                    {
                        SetAnimatorState(idleAnimatorStateId);

                        return false;
                    }
                }
            }
            return true;
        }

        public string GetProperWalkingAnimationId()
        {
            // Any null along the chain from capsule to tile counts as dry land.
            bool isDuringWaterMove = ParentCapsule?.GetProviderLogisticPoint()?.Tile.IsShallowWater() ?? false;

            if (IsCarryingSomething)
                return isDuringWaterMove ? CarryingWaterWalkAnimationName : CarryingWalkAnimationName;
            else
                return isDuringWaterMove ? FreeWaterWalkAnimationName : FreeWalkAnimationName;
        }

        /// <summary>
        /// May set IsCarryingSomething as a side effect. It returns an empty id when a lift is
        /// already under way.
        /// </summary>
        public string GetProperBeforeStartingMoveAnimationId()
        {
            string properAnimationId = IdleAnimationName;
            bool forceIdleAnimation = false;

            // Both the real animator state and the requested state count, so a carrying idle that
            // is still transitioning keeps the carrying idle.
            if (SkinnedMeshAnimator.GetCurrentAnimatorStateInfo(0).IsName(CarryingIdleAnimationName) || CurrentAnimatorState == CarryingIdleAnimationName)
            {
                properAnimationId = CarryingIdleAnimationName;
                forceIdleAnimation = true;
            }

            if (Citizen && Citizen.IsInWorkplace() && Citizen.CurrentWorkforce)
            {
                IWorkforceProvider workforceProvider = Citizen.CurrentWorkforce.GetWorkforceProvider();

                // Construction and deconstruction work never picks a lift; only idle or carrying
                // idle is returned.
                if (workforceProvider is PCConstructionCommand || workforceProvider is PCDeconstructionCommand)
                    return properAnimationId;

                if (workforceProvider is PCBuildingInstance buildingInstance)
                {
                    PCBuilding building = buildingInstance.Building;

                    // Taken together, these checks pass only for Survival-category buildings that
                    // have a ProductivityLocation function.
                    if (building.ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.ProductivityLocation)
                         && !building.Category.Id.Equals(DevelopmentBuildingCategoryId)
                         && !building.Category.Id.Equals(ExtractionBuildingCategoryId)
                         && !building.Category.Id.Equals(ProcessingBuildingCategoryId)
                         && building.Category.Id.Equals(SurvivalBuildingCategoryId))
                    {
                        if (!forceIdleAnimation)
                        {
                            // Seeds Unity's global random state from the instance ID plus
                            // truncated unscaled time. Example: ID 1200 at 2.0 s gives seed 1200 +
                            // 10000 = 11200.
                            UnityEngine.Random.InitState(Citizen.GetInstanceID() + (int)(Time.unscaledTime * 5000));

                            // A lift that is already running is not restarted; an empty id is
                            // returned instead.
                            if (SkinnedMeshAnimator.GetCurrentAnimatorStateInfo(0).IsName(CarryingLiftAnimationName) || CurrentAnimatorState.Equals(CarryingLiftAnimationName))
                                properAnimationId = "";
                            else if (UnityEngine.Random.value > 0.75f)
                            {
                                properAnimationId = CarryingLiftAnimationName;
                                IsCarryingSomething = true;
                            }
                        }
                    }
                }
            }

            return properAnimationId;
        }

        /// <summary>
        /// Starts from idle and narrows the choice by workplace, then moving-building status, then
        /// sleep or need state. It may enable props and change IsCarryingSomething.
        /// </summary>
        public string GetProperJustArrivedPlaceAnimationId()
        {
            string properAnimationId = IdleAnimationName;

            if (Citizen.IsInWorkplace() && Citizen.CurrentWorkforce)
            {
                IWorkforceProvider workforceProvider = Citizen.CurrentWorkforce.GetWorkforceProvider();

                // && binds tighter than ||, so a running command of either type selects the
                // hammer. A command that is not running matches none of the branches and stays
                // idle.
                if (workforceProvider is PCConstructionCommand constructionCommand && constructionCommand.IsRunning() ||
                    workforceProvider is PCDeconstructionCommand deconstructionCommand && deconstructionCommand.IsRunning())
                {
                    properAnimationId = HammerUsingOnKneesAnimationName;
                    // The props are toggled under the HammerUsing key even though the on-knees
                    // variant is what plays.
                    CitizenVisualInstance.ChangeAnimationAssociatedPropsActivity(HammerUsingAnimationName, true);
                }
                else if (workforceProvider is PCBuildingInstance buildingInstance)
                {
                    PCBuilding building = buildingInstance.Building;

                    if (building.ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.ProductivityLocation))
                    {
                        // Arriving from a move while carrying drops the load and clears the flag,
                        // so the next walk uses the free cycle.
                        if (ParentCapsule.IsDuringMove && IsCarryingSomething)
                        {
                            properAnimationId = CarryingDropAnimationName;
                            IsCarryingSomething = false;
                        }
                        else if (building.Category.Id.Equals(DevelopmentBuildingCategoryId)
                            || building.Category.Id.Equals(ExtractionBuildingCategoryId)
                            || building.Category.Id.Equals(ProcessingBuildingCategoryId))
                        {
                            properAnimationId = HammerUsingOnKneesAnimationName;
                            CitizenVisualInstance.ChangeAnimationAssociatedPropsActivity(HammerUsingAnimationName, true);
                        }
                        else if (building.Category.Id.Equals(SurvivalBuildingCategoryId) || building.Category.Id.Equals(WellBeingBuildingCategoryId))
                        {
                            // Buildings that require a resource deposit get the kneeling gather.
                            properAnimationId = building.RequireResourceDeposit ? GatheringOnKneesAnimationName : GatheringAnimationName;
                        }
                    }
                    else if (building.ContainsFunctionOfType(PCDataBuildingsModesTuple.EFunctionType.ResourceCollect))
                    {
                        if (building.Asset.Data.ID.StartsWith(ForesterBuildingId))
                        {
                            properAnimationId = ChoppingAnimationName;
                            CitizenVisualInstance.ChangeAnimationAssociatedPropsActivity(ChoppingAnimationName, true);
                        }
                        else if (building.Category && (building.Category.Id.Equals(SurvivalBuildingCategoryId) || building.Category.Id.Equals(WellBeingBuildingCategoryId)))
                        {
                            properAnimationId = building.RequireResourceDeposit ? GatheringOnKneesAnimationName : GatheringAnimationName;
                        }
                    }
                }
            }
            else if (ParentCapsule && ParentCapsule.IsOrWasMovingBuilding)
            {
                properAnimationId = IdleAnimationName;
            }
            else
            {
                // Sitting idle is the default, used when the capsule is not sleeping and no need
                // command is running.
                properAnimationId = IdleSitAnimationName;

                if (ParentCapsule.IsSleeping)
                {
                    // Sick or hospitalized citizens play the recovery pose instead of normal
                    // sleep.
                    if (Citizen.CitizenDiseaseManager.IsSick() || Citizen.CitizenDiseaseManager.IsHospitalized())
                        properAnimationId = RecoveringAnimationName;
                    else
                        properAnimationId = SleepAnimationName;
                }
                else if (Citizen.NeedManager.CurrentExecutionCommand != null)
                {
                    // A missing fulfillment instance gives a null ID, which the next check treats
                    // like an empty one.
                    string needInstanceId = Citizen.NeedManager.CurrentExecutionCommand.GetFulfillmentInstance?.Data.ID;

                    if (needInstanceId.IsNullOrEmpty())
                        properAnimationId = AtPlaceIdleAnimations.GetRandomElement();
                    else if (needInstanceId.StartsWith("Gym"))
                    {
                        // Re-arriving at a gym keeps the current exercise instead of picking a new
                        // one.
                        if (CurrentAnimatorState.StartsWith("Workout"))
                            properAnimationId = CurrentAnimatorState;
                        else
                            properAnimationId = WorkoutGymAnimations.GetRandomElement();
                    }
                    else if (needInstanceId.StartsWith("Work"))
                    {
                        // The "Work" prefix covers WorkingStand and WorkingOnKnees, and also any
                        // Workout state, so these too are kept.
                        if (CurrentAnimatorState.StartsWith("Work") || CurrentAnimatorState.StartsWith(SupervisingAnimationName))
                            properAnimationId = CurrentAnimatorState;
                        else
                            properAnimationId = WorkingAnimations.GetRandomElement();
                    }
                    else if (!needInstanceId.StartsWith("Rest"))
                        properAnimationId = AtPlaceIdleAnimations.GetRandomElement();
                }
            }

            return properAnimationId;
        }

        /// <summary>
        /// Adds nothing to the base cleanup.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
