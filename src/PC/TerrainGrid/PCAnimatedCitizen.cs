/*
 * Drives the visual side of a citizen. BaseInitialize obtains a view from the citizens view
 * controller, picks a sprite and shows the held resource. OnDestroy deactivates that view and
 * hands it back to the controller. Animation runs through animator parameters named like the state
 * constants. SetAnimatorState clears the previous parameter before raising the new one, and when
 * the animator is inactive it records the state so TrySetDelayedTriggerIfNeeded can replay it
 * later. Subclasses supply the held resource, the executor and the speed multiplier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.Logistics;
using PC.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PC.TerrainGrid
{
    [Serializable]
    public abstract class PCAnimatedCitizen : IVisibleCitizen
    {
        /// <summary>
        /// All three controllers are reached through the spawner passed to BaseInitialize, so none
        /// of them is usable before that call.
        /// </summary>
        public PCCitizensViewController CitizensViewController => CapsuleSpawner.CitizensViewController;

        public PCTerrainGridController TerrainGridController => CapsuleSpawner.TerrainGridController;

        public PCTimeManager TimeManager => CapsuleSpawner.TimeManager;

        protected virtual float AnimationSpeedMultiplier => 1f;

        public const string IdleAnimationName = "Idle";
        public const string FreeWalkAnimationName = "FreeWalk";
        public const string FreeWalkFastAnimationName = "FreeWalkFast";
        public const string FreeWaterWalkAnimationName = "FreeWaterWalk";
        public const string FreeRunAnimationName = "FreeRun";
        public const string ClimbingAnimationName = "ClimbingUp";
        public const string ClimbingUpFinishAnimationName = "ClimbingUpFinish";
        public const string DownClimbingAnimationName = "ClimbingDown";
        public const string CarryingIdleAnimationName = "CarryingIdle";
        public const string CarryingLiftAnimationName = "CarryingLift";
        public const string CarryingDropAnimationName = "CarryingDrop";
        public const string CarryingRunAnimationName = "CarryingRun";
        public const string CarryingWalkAnimationName = "CarryingWalk";
        public const string CarryingWaterWalkAnimationName = "CarryingWaterWalk";
        public const string BoatSwimmingAnimationName = "BoatSwimming";
        public const string IdleSitAnimationName = "IdleSitOnGround";
        public const string SleepAnimationName = "IdleSleep";
        public const string RecoveringAnimationName = "Recovering";
        public const string TalkAnimationName1 = "Talk";
        public const string TalkAnimationName2 = "Talk_2";
        public const string TalkAnimationName3 = "Talk_3";
        public const string SupervisingAnimationName = "Supervising";
        public const string WorkingStandAnimationName = "WorkingStand";
        public const string WorkingOnKneesAnimationName = "WorkingOnKnees";
        public const string ChoppingAnimationName = "Chopping";
        public const string HammerUsingAnimationName = "HammerUsing";
        public const string HammerUsingOnKneesAnimationName = "HammerUsingOnKnees";
        public const string GatheringAnimationName = "Gathering";
        public const string GatheringOnKneesAnimationName = "GatheringOnKnees";
        public const string ShootingFlareAnimationName = "ShootingFlare";

        public const string DyingAnimationName = "Dying";

        public const string ProtestingAnimationName1 = "Protesting";
        public const string ProtestingAnimationName2 = "Protesting_2";
        public const string ProtestingAnimationName3 = "Protesting_3";
        
        private CapsuleSpawner CapsuleSpawner;
        
        public PCCitizenVisualInventory CitizenVisualInstance { get; private set; }
        
        public Animator SkinnedMeshAnimator => CitizenVisualInstance.SkinnedMeshAnimator;
        
        /// <summary>
        /// Starts as Idle, so a first request for Idle returns false from SetAnimatorState and sets
        /// no parameter.
        /// </summary>
        public string CurrentAnimatorState { get; private set; } = IdleAnimationName;

        /// <summary>
        /// Holds a state that was set while the animator was inactive or disabled. Null and empty
        /// both mean nothing is pending, because every reader tests with IsNullOrEmpty.
        /// </summary>
        public string DelayedAnimatorState { get; private set; } = null;

        protected PCCitizen Citizen;

        public PCCitizen GetCitizen()
        {
            return Citizen;
        }

        protected Sprite _Sprite;

        public Sprite GetSprite()
        {
            return _Sprite;
        }

        protected virtual Sprite GetSpriteToSet()
        {
            // Returns null when there is no citizen; otherwise a random entry from the tribe's
            // base worker sprites.
            return Citizen?.Tribe.Asset.BaseWorkersSprites.GetRandomElement();
        }

        public bool WasFirstAnimatorUpdate;
        public bool DuringHoldingResources;
        protected PCResource HoldingResource;

        public bool IsCarryingSomething;

        public virtual PCLogisticRequestExecutor GetExecutor() => null;

        /// <summary>
        /// Order matters here. The spawner must be stored before the view is created, because
        /// CitizensViewController reads it. The view must exist before UpdateHeldResourceVisibility
        /// looks up its resource objects.
        /// </summary>
        protected void BaseInitialize(CapsuleSpawner capsuleSpawner, GameObject parentObject,
            PCCitizen citizen)
        {
            CapsuleSpawner = capsuleSpawner;
            Citizen = citizen;

            CitizenVisualInstance =
                CitizensViewController.CreateCitizenView(Citizen, parentObject);

            // Initialization continues after this log. UpdateHeldResourceVisibility then logs
            // again and returns, because GetResourceIdToObject yields null.
            if (CitizenVisualInstance == null)
            {
                Debug.LogError($"No {nameof(CitizenVisualInstance)} for {Citizen}");
            }

            _Sprite = GetSpriteToSet();

            UpdateHeldResourceVisibility();
        }


        public Dictionary<string, GameObject> GetResourceIdToObject()
        {
            if (CitizenVisualInstance == null)
            {
                Debug.LogError(
                    $"No {nameof(CitizenVisualInstance)} for {Citizen} in {nameof(GetResourceIdToObject)} method!");
                return null;
            }

            return CitizenVisualInstance.ResourceIdToObject;
        }

        public void AddToRenderersHolder(PCCapsuleRenderersHolder renderersHolder)
        {
            var resourceIdToObject = GetResourceIdToObject();

            if (resourceIdToObject == null)
            {
                Debug.LogError(
                    $"No {nameof(resourceIdToObject)} for {Citizen} in {nameof(AddToRenderersHolder)} method!");
                return;
            }

            // Refreshes twice: first with the held-resource objects, then with every object tied
            // to an animation, flattened from the per-animation lists.
            renderersHolder.RefreshAdditionalRendererDataList(resourceIdToObject.Values.ToList());

            renderersHolder.RefreshAdditionalRendererDataList(
                CitizenVisualInstance.AnimationIdToGameObjects.SelectMany(kv => kv.Value.GameObjects).ToList());
        }

        public virtual void OnRenderersRefreshed()
        {
            SetTribeMaterial();
        }

        public void SetTribeMaterial()
        {
            // Seeding with the citizen ID makes the material pick repeatable, so the same citizen
            // gets the same colour on every refresh. It also reseeds Unity's shared random
            // generator.
            Random.InitState(Citizen.ID);

            if (Citizen.Tribe.MaleColorMaterials == null || Citizen.Tribe.FemaleColorMaterials == null)
            {
                Debug.LogError("Materials for Tribe [" + Citizen.Tribe.GetId() + "] is not set");
                return;
            }

            // Gender selects which tribe list to draw from. The pick is assigned as
            // sharedMaterial, so the renderers use the asset itself rather than per-renderer
            // copies.
            var assetMaterial = Citizen.Gender == PCCitizen.EGender.Male
                ? Citizen.Tribe.MaleColorMaterials.GetRandomElement()
                : Citizen.Tribe.FemaleColorMaterials.GetRandomElement();

            foreach (var meshRenderer in CitizenVisualInstance.MeshRenderersToUpdateTribeColors)
            {
                meshRenderer.sharedMaterial = assetMaterial;
            }
        }

        /// <summary>
        /// Changes only the bookkeeping, not the animator. The next SetAnimatorState compares
        /// against this state and unsets it.
        /// </summary>
        public void ForceSetCurrentAnimatorState(string newState)
        {
            CurrentAnimatorState = newState;
        }

        /// <summary>
        /// Returns false when the state is already current. The new state is set and the old one
        /// unset, each with the call that matches its own parameter type.
        /// </summary>
        public bool SetAnimatorState(string newState)
        {
            if (CurrentAnimatorState.Equals(newState))
                return false;

            // A name with no matching parameter is logged below and then treated as a trigger.
            AnimatorControllerParameterType parameterType = AnimatorControllerParameterType.Trigger;

            if (CitizenVisualInstance.AnimatorParametersHelper.TryGetValue(newState,
                    out AnimatorControllerParameter animatorControllerParameter))
            {
                parameterType = animatorControllerParameter.type;
            }
            else
            {
                Debug.LogError($"{SkinnedMeshAnimator} has no parameter: {newState}");
            }

            // Skipped when no state is recorded, for example after ForceSetCurrentAnimatorState
            // with an empty string.
            if (!CurrentAnimatorState.IsNullOrEmpty())
            {
                UnsetAnimatorParameter(GetParameterType(CurrentAnimatorState), CurrentAnimatorState);
            }

            CurrentAnimatorState = newState;

            SetAnimatorParameter(parameterType, newState);

            // The parameter is still set now. The state is also kept as delayed, so
            // TrySetDelayedTriggerIfNeeded sets it again once the animator is active and enabled.
            // An earlier pending state is overwritten, so only the latest is kept.
            if (!SkinnedMeshAnimator.gameObject.activeInHierarchy || !SkinnedMeshAnimator.enabled)
            {
                DelayedAnimatorState = CurrentAnimatorState;
            }
            else
            {
                DelayedAnimatorState = "";
            }

            return true;
        }

        /// <summary>
        /// Call once the animator is active again. The pending state is replayed with the call
        /// that matches its parameter type.
        /// </summary>
        public void TrySetDelayedTriggerIfNeeded()
        {
            // Both checks must pass; otherwise the pending state stays for a later call.
            if (DelayedAnimatorState.IsNullOrEmpty())
                return;
            
            if (!SkinnedMeshAnimator.gameObject.activeInHierarchy || !SkinnedMeshAnimator.enabled)
                return;
            
            SetAnimatorParameter(GetParameterType(DelayedAnimatorState), DelayedAnimatorState);
            DelayedAnimatorState = "";
        }

        void SetAnimatorParameter(AnimatorControllerParameterType type, string parameterName)
        {
            // A Bool parameter stays true until it is unset. Every other type, including the
            // fallback for a missing name, is fired as a trigger.
            if (type == AnimatorControllerParameterType.Bool)
            {
                SkinnedMeshAnimator.SetBool(parameterName, true);
            }
            else
            {
                SkinnedMeshAnimator.SetTrigger(parameterName);
            }
        }

        /// <summary>
        /// Mirrors SetAnimatorParameter: a Bool goes false, and anything else has its trigger
        /// reset.
        /// </summary>
        void UnsetAnimatorParameter(AnimatorControllerParameterType type, string parameterName)
        {
            if (type == AnimatorControllerParameterType.Bool)
            {
                SkinnedMeshAnimator.SetBool(parameterName, false);
            }
            else
            {
                SkinnedMeshAnimator.ResetTrigger(parameterName);
            }
        }

        /// <summary>
        /// Uses the same Trigger fallback as SetAnimatorState, so the set and unset calls for an
        /// unknown name stay paired.
        /// </summary>
        private AnimatorControllerParameterType GetParameterType(string parameterName)
        {
            return CitizenVisualInstance.AnimatorParametersHelper.TryGetValue(parameterName,
                out AnimatorControllerParameter parameter)
                ? parameter.type
                : AnimatorControllerParameterType.Trigger;
        }

        /// <summary>
        /// Base citizens hold nothing; overrides decide what to show.
        /// </summary>
        protected virtual PCResource GetCurrentResourceToHeld() => null;

        void UpdateHeldResourceVisibility()
        {
            UpdateHeldResourceVisibility(GetCurrentResourceToHeld());
        }

        /// <summary>
        /// Every resource object is hidden first, so at most one is visible after the call.
        /// DuringHoldingResources becomes true whenever a resource is given, even if no object
        /// exists to show it.
        /// </summary>
        void UpdateHeldResourceVisibility(PCResource newHoldingResource)
        {
            DuringHoldingResources = false;

            HoldingResource = newHoldingResource;

            var resourceIdToObject = GetResourceIdToObject();

            if (resourceIdToObject == null)
            {
                Debug.LogError("resourceIdToObject is null!");
                return;
            }

            foreach (GameObject go in resourceIdToObject.Values)
            {
                if (go)
                {
                    go.TrySetActive(false);
                }
            }

            if (!HoldingResource)
            {
                return;
            }

            DuringHoldingResources = true;

            // The lookup falls back from the resource's id to the "Default" entry. If neither
            // exists, or the found object is destroyed, nothing is shown. For example, a resource
            // without its own entry shows the Default object tinted with its colour.
            if ((!resourceIdToObject.TryGetValue(HoldingResource.GetId(), out GameObject gameObject) &&
                 !resourceIdToObject.TryGetValue("Default", out gameObject)) ||
                !gameObject)
            {
                return;
            }


            Color color = HoldingResource.Asset.PrimitiveColor;

            gameObject.TrySetActive(true);

            var renderers = gameObject
                .GetComponentsInChildren<Renderer>();

            foreach (var renderer in renderers)
            {
                if (!renderer)
                {
                    continue;
                }

                // renderer.materials yields per-renderer instances, so the tint stays on this
                // citizen's prop. Both the base and unlit colours are set to the same value.
                var materials = renderer.materials;

                foreach (var mat in materials)
                {
                    if (!mat)
                    {
                        continue;
                    }

                    mat.SetColor(ShaderPropertyIDs.BaseColor, color);
                    mat.SetColor(ShaderPropertyIDs.UnlitColor, color);
                }
            }
        }

        public virtual void OnDestroy()
        {
            // Skipped during reloads or quitting, which leaves the view as it is.
            if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
                return;

            // A missing or dead citizen switches to Dying before the view is deactivated and
            // handed back to the controller.
            if (!Citizen || !Citizen.IsAlive())
            {
                SetAnimatorState(DyingAnimationName);
            }
            
            
            CitizenVisualInstance.Deactivate();
            CitizensViewController.PutBackToHashSet(CitizenVisualInstance);
        }
    }
}
