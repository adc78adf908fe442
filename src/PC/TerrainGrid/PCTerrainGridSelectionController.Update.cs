/*
 * Runs the per-frame selection loop for the terrain grid. It exits outside active gameplay, sets
 * the RTS camera lock and drops selection and highlight references whose objects went inactive. It
 * then picks the object under the cursor, from a hovered billboard or from a prioritized physics
 * raycast. That highlight drives mesh colors, renderer emission, tooltips and hover events. Mouse,
 * submit, cancel and delete input then move press-then-release flags for selecting, building,
 * moving buildings, road deconstruction and exploration flags. Last, it ticks the build and
 * deconstruction phases and the sub-controllers, and stores this frame's key, rotation and
 * archetype values for the next frame's comparisons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using PC.Citizens;
using PC.UI;
using PC.WorldView;
using VM;
using Random = UnityEngine.Random;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using PC.Settings;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PC.TerrainGrid
{
    public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour
    {
        /// <summary>
        /// Called by Unity once per frame. The steps depend on their order: input handling reads
        /// the highlight worked out earlier in the same frame, and the Prev fields at the end are
        /// meant for the next frame. Either early return skips that bookkeeping, so the Prev values
        /// keep what they held on the last full frame.
        /// </summary>
        private void Update()
        {
            if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting) return;
            // The cursor ground position must be fresh before the tile lookup below uses it.
            UpdateCursorGroundPosition();
            CheckForLazyInitialization();
            var targetCamera = Get_Main_RTS_Camera;
            if (!targetCamera) return;
            // Since && binds tighter than ||, the camera is locked when any one group holds. These
            // are: a blocking overlay is active and does not allow camera unlock; there is no
            // toolbar selection instance; the toolbar selection is shown while not building; or
            // onboarding blocks camera moves. For example, an open toolbar selection outside build
            // mode locks it, but the same selection during building leaves it free.
            targetCamera.LockCameraControll =
                PCUIBlockingOverlay.IsSomeActive() && !PCUIBlockingOverlay.UnlockCameraWhenBlocked || !PCUIToolbarSelectionController.Instance ||
                PCUIToolbarSelectionController.Instance.IsSelectionShown && !IsDuringBuilding() || IsOnboardingBlockCameraMove();
            
            // While any blocking overlay is up, the deposit group tooltip is hidden and all
            // highlight, selection and input handling is skipped for this frame.
            if (PCUIBlockingOverlay.IsSomeActive())
            {
                if (DepositGroupSelectionController.DepositGroupTooltip.IsShown) DepositGroupSelectionController.DepositGroupTooltip.HideTooltip();
                return;
            }
            // A selection whose object went inactive is moved to its view base's root transform if
            // that tile still has content. If the transform is still inactive after that, the
            // selection is cleared.
            if (SelectedTransform && !SelectedTransform.gameObject.activeInHierarchy)
            {
                if (SelectedViewBase && SelectedViewBase.TerrainGridTile.Content.IsSomeContent()) SetSelectedTransform(SelectedViewBase.transform);
                if (SelectedTransform && !SelectedTransform.gameObject.activeInHierarchy) SetSelectedTransform(null);
            }
            while (CurrentHighlightedRenderers.Remove(null));
            while (SelectedRenderers.Remove(null));
            // A highlight whose object went inactive is dropped. Its mesh color is reset only when
            // it is not the selected view, so the selection coloring survives.
            if (CurrentHighlightedTransform && !CurrentHighlightedTransform.gameObject.activeInHierarchy)
            {
                CurrentHighlightedTransform = null;
                if (CurrentHighlightedViewBase)
                {
                    if (!SelectedTransform || CurrentHighlightedViewBase != SelectedViewBase) CurrentHighlightedViewBase.TryResetMeshColor();
                }
                CurrentHighlightedViewBase = null;
                CurrentHighlightedTileWithObject = null;
                DepositGroupSelectionController.MarkToRefreshVisuals();
            }

            // These locals collect this frame's highlight candidate. They are compared with the
            // stored Current fields further down to decide whether the highlight changed.
            Transform currentHighlightedTransform = null;
            PCWorldViewBase currentHighlightedViewBase = null;
            bool canSelectSomething = CanHighlightOrSelectSomething();

            // The lookup can return null off the grid. TargetTile keeps the last non-null tile, so
            // a cursor leaving the grid keeps the previous target.
            var tile = TerrainGridController.GetSafeTileAtPos(CursorGroundPosition);
            // Interaction pixels are rebuilt when the target tile changes and the callback asks
            // for it. Otherwise, during building, they are rebuilt when either Control key changes
            // state compared with the last frame.
            if (TargetTile != tile && ShouldUpdateInteractionTextureWhenTargetTileChanged())
            {
                MarkToClearInteractionPixelsForAllSections();
            }
            else if (IsDuringBuilding())
            {
                if (InputManager.IsLeftControl != PrevLeftControlState || InputManager.IsRightControl != PrevRightControlState)
                {
                    MarkToClearInteractionPixelsForAllSections();
                }
            }
            

            PCStructureInstance structureOnTile = null;
            // Holding Control while scrolling, in arch-test mode with an archetype chosen, changes
            // the build scale bonus instead of zooming.
            if (PCArchTestController.Instance && IsDuringBuilding() && GetChosenArchetypeToBuild() != null)
            {
                if (InputManager.IsLeftControl || InputManager.IsRightControl)
                {
                    // Adding this game object as a zoom-lock source keeps the scroll wheel from
                    // zooming while Control is held. It is removed again once Control is released.
                    Get_Main_RTS_Camera.ZoomLockedSources.Add(gameObject);
                    var input = (int)Get_Main_RTS_Camera.ScrollWheel;
                    if (input != 0)
                    {
                        // The lower bound lets the footprint shrink down to a single tile. For a 3
                        // by 5 archetype, min = -(3 - 1) = -2.
                        var min = -(Mathf.Min(GetChosenArchetypeToBuild().GetWidth(), GetChosenArchetypeToBuild().GetLength()) - 1f);
                        var r = 10f;
                        // The visual bonus moves in tenths: it is multiplied by 10, the scroll
                        // ticks are added, the result is rounded and divided by 10, then clamped
                        // to [min - 0.1, 40]. For example, 0.3 with one tick up gives RoundToInt(3
                        // + 1) / 10 = 0.4.
                        ObjectToBuildVisualScaleBonus = Mathf.Clamp(Mathf.RoundToInt(ObjectToBuildVisualScaleBonus * r + input) / r, min - 1f / r, 40f);
                        // The integer bonus follows the rounded visual value, clamped to
                        // [round(min), 40], and is not changed while a watchman is chosen to
                        // spawn. For example, a visual value of 0.4 gives 0, and 0.6 gives 1.
                        if (PCArchTestController.Instance.ChoosedWatchmanToSpawn == null) ObjectToBuildScaleBonus = Mathf.Clamp(Mathf.RoundToInt(ObjectToBuildVisualScaleBonus), Mathf.RoundToInt(min), 40);
                        MarkToClearInteractionPixelsForAllSections();
                        MarkToRefreshClustersAvailableToDisplayByColorIndexDuringBuilding();
                    }
                }
                else
                {
                    Get_Main_RTS_Camera.ZoomLockedSources.Remove(gameObject);
                }
            }
            else
            {
                // Outside that arch-test build mode both bonuses go back to zero, so the next
                // build starts unscaled.
                ObjectToBuildScaleBonus = 0;
                ObjectToBuildVisualScaleBonus = 0;
            }
            if (tile != null)
            {
                TargetTile = tile;
            }
                

            if (TargetTile != null)
            {
                structureOnTile = TargetTile.Content.GetStructure();
                if (structureOnTile)
                {
                    // A structure counts as hidden when it is locked in fog and its building data
                    // is flagged HiddenInFog. Content that is not a building is never hidden by
                    // this check.
                    var hiddenInFog = structureOnTile.Visibility == PCTerrainGridTileVisibilityController.Visibility.LockedInFog && (structureOnTile.GetStructureContent() as PCBuildingInstance)?.Building.Asset.Data.HiddenInFog == true;
                    // Hidden structures block highlighting, except while building with an
                    // archetype chosen. The && is evaluated before the ||.
                    canSelectSomething &= IsDuringBuilding() && GetChosenArchetypeToBuild() != null || !hiddenInFog;
                }
            }
            
            if (canSelectSomething)
            {
                if (!IsStructureHighlightOrSelectionBlocked())
                {
                    // Highlighting is only done while the application has focus, so the cursor
                    // position is not used when the window is in the background.
                    var isApplicationFocused = EventSystem.current.isFocused;
                    if (isApplicationFocused)
                    {
                        // The structure view on the tile under the cursor is the fallback
                        // highlight when neither a billboard nor a raycast finds a target.
                        var currentHighlightedStructureView = WorldViewConstructor.GetViewForStructure(structureOnTile);
                        // Using Raycast to detect mouse position:
                        Transform raycastedTransform = null;
                        bool isSomethingRaycasted = false;
                        // Accepts the hit if it carries targetsTag, or moves up to its direct
                        // parent if that parent has the tag. Only one parent level is checked;
                        // otherwise the hit is discarded.
                        void CheckRaycastetTransform()
                        {
                            if (isSomethingRaycasted && !raycastedTransform.CompareTag(targetsTag))
                            {
                                if (raycastedTransform.parent != null)
                                {
                                    if (raycastedTransform.parent.CompareTag(targetsTag)) raycastedTransform = raycastedTransform.parent;
                                    else
                                    {
                                        isSomethingRaycasted = false;
                                    }
                                }
                                else
                                {
                                    isSomethingRaycasted = false;
                                }
                            }
                        }

                        // A hovered, live billboard takes precedence over raycasting. The
                        // transform it follows is accepted only if a PCWorldViewBase sits directly
                        // on that transform, not on a parent.
                        if(PCUIBillboard.CurrentHoveredBillboard && PCUIBillboard.CurrentHoveredBillboard.DataIsAlive && PCUIBillboard.CurrentHoveredBillboard.BillboardData.TransformToFollow)
                        {
                            raycastedTransform = PCUIBillboard.CurrentHoveredBillboard.BillboardData.TransformToFollow;
                            var s = raycastedTransform.GetComponent<PCWorldViewBase>();
                            if (s)
                            {
                                isSomethingRaycasted = true;
                                currentHighlightedViewBase = s;
                            }
                            else raycastedTransform = null;
                        }
                        
                        if (!isSomethingRaycasted)
                        {
                            // The ray starts at the confined mouse position and its origin is
                            // pushed forward by MinRaycastClip, so hits closer than that to the
                            // camera are ignored.
                            Ray ray = targetCamera.GetThisCamera.ScreenPointToRay(RTS_Camera.Instance.ConfinedMousePosition);
                            ray.origin += ray.direction * MinRaycastClip;
                            Transform hitTransform = new RectTransform();
                            float dist = float.MaxValue;
                            int bestPriority = -1;
                            // Among all hits on the selection mask up to the far clip plane, the
                            // highest priority wins, and equal priorities go to the nearest hit.
                            // For example, a priority-2 hit at squared distance 100 beats a
                            // priority-1 hit at 4. Squared distance is enough, because it is only
                            // compared.
                            foreach (RaycastHit hit in Physics.RaycastAll(ray.origin, ray.direction, targetCamera.GetThisCamera.farClipPlane, TerrainGridManager.MainSelectionMask.value))
                            {
                                int currentPriority = CheckObjectRaycastPriority(hit.transform);
                                var currentDist = (hit.point - ray.origin).sqrMagnitude;
                                if (currentPriority > bestPriority || currentPriority == bestPriority && currentDist < dist)
                                {
                                    bestPriority = currentPriority;
                                    hitTransform = hit.transform;
                                    dist = currentDist;
                                    isSomethingRaycasted = true;
                                }
                            }
                            if (isSomethingRaycasted)
                            {
                                raycastedTransform = hitTransform;
                                // Only the winning hit goes through the tag check. If it fails,
                                // nothing counts as raycasted and the tile's structure view below
                                // becomes the highlight.
                                CheckRaycastetTransform();
                            }
                        }
                        if (isSomethingRaycasted)
                        {
                            if (raycastedTransform.gameObject.layer != BillboardLayerMask.value)
                            {
                                currentHighlightedTransform = raycastedTransform;
                                if (currentHighlightedTransform)
                                {
                                    // Hover feedback is sent to the nearest
                                    // PCVisibleObjectPrefabProperties above the hit, every frame
                                    // the hit lasts.
                                    var visObj = currentHighlightedTransform.GetComponentInParent<PCVisibleObjectPrefabProperties>();
                                    if (visObj)
                                    {
                                        visObj.OnHover();
                                    }

                                    // If no billboard supplied the view base, it is looked up in
                                    // the hit's parents. When that view belongs to a grid tile,
                                    // the highlight moves up to the view's root transform.
                                    if (!currentHighlightedViewBase)
                                    {
                                        var viewBase = currentHighlightedTransform.GetComponentInParent<PCWorldViewBase>();
                                        currentHighlightedViewBase = viewBase;
                                        if (viewBase && viewBase.TerrainGridTile != null)
                                        {
                                            currentHighlightedTransform = viewBase.transform;
                                            currentHighlightedViewBase = viewBase;
                                        }
                                    }
                                }
                            }
                        }
                        else if (currentHighlightedStructureView)
                        {
                            currentHighlightedTransform = currentHighlightedStructureView.transform;
                            currentHighlightedViewBase = currentHighlightedStructureView;
                        }
                        else if (UIController != null && UIController.StructureDetailsView4K != null && UIController.StructureDetailsView4K.IsShown && InputManager.IsJoystick)
                        {
                            UIController.StructureDetailsView4K.Hide();
                            DeselectCurrent();
                        }
                    }
                }
            }
            // Narrows the highlight to the first object in the view that has a box collider or a
            // visual object, preferring the box collider within that same object.
            if (currentHighlightedTransform && currentHighlightedViewBase && currentHighlightedViewBase.Objects.Count > 0)
            {
                foreach (var obj in currentHighlightedViewBase.Objects)
                {
                    if (obj.BoxCollider)
                    {
                        currentHighlightedTransform = obj.BoxCollider.transform;
                        break;
                    }
                    if (obj.VisualObject)
                    {
                        currentHighlightedTransform = obj.VisualObject.transform;
                        break;
                    }
                }
            }

            // The highlight is refreshed when it changes. In joystick mode with a
            // non-keyboard/mouse input mode, it is refreshed every frame.
            if (CurrentHighlightedTransform != currentHighlightedTransform || InputManager.IsJoystick && InputManager.InputMode != PCInput.EInputMode.KeyboardMouse)
            {
                TryHideTooltipForBuilding();
                // The old highlight emission is cleared unless those renderers are also selected.
                // Only the first renderer is checked to decide this.
                if (CurrentHighlightedRenderers.Count > 0 && !SelectedRenderers.Contains(CurrentHighlightedRenderers[0])) ClearCurrentHighlightedRenderersEmission();
                CurrentHighlightedTransform = currentHighlightedTransform;
                CurrentHighlightedTileWithObject = null;

                // The previous view base is kept so that, further down, the hover-stopped handling
                // runs only when the view actually changed.
                var previousHighlightedViewBase = CurrentHighlightedViewBase;
                if (CurrentHighlightedViewBase)
                {
                    // When the old highlight is the selected view, its color and this field are
                    // left alone so the selection coloring survives.
                    if (!SelectedTransform || CurrentHighlightedViewBase != SelectedViewBase)
                    {
                        CurrentHighlightedViewBase.TryResetMeshColor();
                        CurrentHighlightedViewBase = null;
                    }
                }
                if (CurrentHighlightedTransform)
                {
                    CurrentHighlightedViewBase = CurrentHighlightedTransform.GetComponentInParent<PCWorldViewBase>();
                    if (CurrentHighlightedViewBase)
                    {
                        CurrentHighlightedTileWithObject = CurrentHighlightedViewBase.TerrainGridTile;
                        // Highlight coloring, the locked-deposit billboard and the hover-started
                        // event apply only when the view is not the current selection.
                        if (!SelectedTransform || CurrentHighlightedViewBase != SelectedViewBase)
                        {
                            CurrentHighlightedViewBase.SetInteractionMeshColor(PCWorldViewController.EInteractionState.Highlighted);
                            AddBillboardToViewBaseIfItsDepositWithLockedTech(CurrentHighlightedViewBase);
                            CoreEventBuildingHoverStarted.Invoke();
                        }
                        // Starts the tooltip delay countdown, for mouse input only.
                        if (!InputManager.IsJoystick) ShowTooltipForBuildingCounter = ShowTooltipForBuildingDelay;
                    }
                    // Renderers are collected from the whole view base when there is one, and
                    // otherwise from the highlighted transform alone.
                    CurrentHighlightedRenderers.Clear();
                    Transform chvb = CurrentHighlightedTransform;
                    if (CurrentHighlightedViewBase)
                    {
                        chvb = CurrentHighlightedViewBase.transform;
                    }
                    CurrentHighlightedRenderers.AddRange(chvb.GetComponentsInChildren<Renderer>());
                    // In this joystick mode, hovering acts as selecting: the details view is set
                    // up and structure-selected events fire. The archetype and instance events
                    // fire only when the hovered view differs from the previous one.
                    if (InputManager.IsJoystick && InputManager.InputMode == PCInput.EInputMode.KeyboardMouse)
                    {
                        if (!UIController.StructureDetailsView4K.IsShown) UIController.StructureDetailsView4K?.Setup(CurrentHighlightedViewBase);
                        if (CurrentHighlightedViewBase is PCWorldViewStructure v)
                        {
                            var structure = v.Structure;
                            StructureSelectedEvent?.Invoke(structure);
                            CoreEventBuildingHoverStopped.Invoke();
                            CurrentHighlightedViewBase.Billboards.RemoveBillboard(EBillboardType.Information, TerrainGridManager.BillboardIconsCollection.DepositLockedForScavengeIcon);
                            if (previousHighlightedViewBase != CurrentHighlightedViewBase)
                            {
                                CoreEventStructureSelected.Invoke(structure.GetBuildableArchetype());
                                CoreEventStructureInstanceSelected.Invoke(structure);
                            }
                        }
                    }
                }
                DepositGroupSelectionController.MarkToRefreshVisuals();
                // The previous view reverts to the Selected color if a building range highlights
                // it, and to Default otherwise. Its locked-deposit billboard is removed unless it
                // is the selected view.
                if (previousHighlightedViewBase != CurrentHighlightedViewBase)
                {
                    if (previousHighlightedViewBase)
                    {
                        if (previousHighlightedViewBase is PCWorldViewStructure pwvs && pwvs.HighlightedByRange == PCBuildingRange.RangeType.Building) previousHighlightedViewBase.SetInteractionMeshColor(PCWorldViewController.EInteractionState.Selected);
                        else previousHighlightedViewBase.SetInteractionMeshColor(PCWorldViewController.EInteractionState.Default);
                        CoreEventBuildingHoverStopped.Invoke();
                        if (SelectedViewBase != previousHighlightedViewBase) previousHighlightedViewBase.Billboards.RemoveBillboard(EBillboardType.Information, TerrainGridManager.BillboardIconsCollection.DepositLockedForScavengeIcon);
                    }
                    if (NeedsFilterView.Value.IsActiveView()) PCHeatmapController.MarkToRefresh();
                }
            }
            
            // If the building being moved was destroyed or is under construction, cancel is armed
            // and targetRotateButton sends this frame through the release branch below, as if the
            // right button had been released.
            var targetRotateButton = false;
            if (BuildingToMove != null && ((BuildingToMove as VMSerializableScriptableObject).SafeIsUnityNull() || BuildingToMove.IsDuringConstruction))
            {
                if (!ReadyToCancelBuilding)
                {
                    ReadyToCancelBuilding = true;
                    ReadyToCancelBuildingTimeStamp = Time.unscaledTime;
                }
                targetRotateButton = true;
            }

            var cancelBuilding = false;
            // A right press only arms cancel or deselect and stamps the time. The action itself
            // waits for release, so a press-and-drag can be told apart from a click. Later frames
            // of the same press keep the first timestamp.
            if (InputManager.IsMouseRightButtonDown && !UIController.OnboardingWindowActive())
            {
                if (IsDuringBuilding() || RoadDeconstructionMode || ExplorationFlagMode)
                {
                    if (RoadDeconstructionMode)
                    {
                        if (!ReadyToCancelRoadDeconstruction)
                        {
                            ReadyToCancelRoadDeconstruction = true;
                            ReadyToCancelRoadDeconstructionTimeStamp = Time.unscaledTime;
                        }
                    }
                    else
                    {
                        if (!ReadyToCancelBuilding)
                        {
                            ReadyToCancelBuilding = true;
                            ReadyToCancelBuildingTimeStamp = Time.unscaledTime;
                        }
                    }
                }
                else
                {
                    BackgroundClickAction?.Invoke();
                }
                if (!ReadyToDeselectSelectedTransform)
                {
                    ReadyToDeselectSelectedTransform = true;
                    ReadyToDeselectSelectedTransformTimeStamp = Time.unscaledTime;
                }
            }
            else if ((InputManager.IsMouseRightButtonUp || targetRotateButton || InputManager.IsCancelAnyMode) && !UIController.OnboardingWindowActive())
            {
                var deselectMode = false;
                if (ReadyToCancelBuilding || ReadyToCancelRoadDeconstruction || InputManager.IsCancelAnyMode)
                {
                    if (ExplorationFlagMode)
                    {
                        ExplorationFlagMode = false;
                    }
                    else if (RoadDeconstructionMode)
                    {
                        // If a deconstruction path has a start tile, only that pending path is
                        // dropped and the mode stays on. Without a start tile, the whole mode is
                        // left.
                        if (RoadDeconstructionStartTile != null)
                        {
                            CancelRoadDeconstructionReadyToPerform();
                            ReadyToCancelRoadDeconstruction = false;
                        }
                        else
                        {
                            CancelRoadDeconstructionMode();
                            RoadDeconstructionModeCanceled?.Invoke();
                        }
                    }
                    else if (BuildingToMove != null)
                    {
                        // Cancelling a moving building clears its new target. The cancelBuilding
                        // flag makes the code below reselect the previous radio structure, and
                        // keeps the cancel key below from cancelling a second time in the same
                        // frame.
                        if (BuildingToMove is PCMovingBuildingInstance movingBuildingToMove)
                        {
                            movingBuildingToMove.CancelSettingNewTarget();
                            cancelBuilding = true;
                        }
                        BuildingToMove = null;
                    }
                    // An active drag is dropped together with the ready-to-build state. Otherwise
                    // building is cancelled completely.
                    if (StructureBuildingStartTile != null)
                    {
                        CancelDragBuilding();
                        CancelObjectReadyToBuild();
                        deselectMode = true;
                    }
                    else
                    {
                        CancelBuilding(true);
                        if (cancelBuilding)
                        {
                            SelectStructure(UIController.StructureDetailsView4K.PreviousRadioStructure.ProvideStructureInstance);
                            UIController.StructureDetailsView4K.SetupWithRadioStructure();
                        }
                        deselectMode = true;
                    }
                    ReadyToCancelBuilding = false;
                }
                else if (ReadyToDeselectSelectedTransform)
                {
                    DeselectCurrent();
                    deselectMode = true;
                }
                // After a deselect, emission is cleared only if nothing is highlighted. That way a
                // hovered object keeps its glow.
                if (deselectMode && !CurrentHighlightedTransform) ClearCurrentHighlightedRenderersEmission();
            }
            else if (!InputManager.IsMouseRightButton)
            {
                ReadyToCancelBuilding = false;
                ReadyToCancelRoadDeconstruction = false;
            }
            else if (InputManager.MouseAxisExceedsInteractionThreshold)
            {
                var ctime = Time.unscaledTime;
                if (ctime - ReadyToDeselectSelectedTransformTimeStamp > HoldClickDelay)
                {
                    ReadyToDeselectSelectedTransform = false;
                }
                if (ctime - ReadyToCancelBuildingTimeStamp > HoldClickDelay)
                {
                    ReadyToCancelBuilding = false;    
                }
                if (ctime - ReadyToCancelRoadDeconstructionTimeStamp > HoldClickDelay)
                {
                    ReadyToCancelRoadDeconstruction = false;
                }
            }
            
            // A left press marks the highlighted object as pending selection and arms build or
            // deconstruction. The background click action runs on every left press, even when
            // nothing can be selected.
            if (InputManager.IsMouseLeftButtonDown && !UIController.OnboardingWindowActive())
            {
                if (canSelectSomething)
                {
                    if (CurrentHighlightedTransform) TransformReadyToSelect = CurrentHighlightedTransform;
                    if (TransformReadyToSelect != SelectedTransform) DeselectCurrent();
                    if (RoadDeconstructionMode)
                    {
                        IsRoadDeconstructionReadyToPerform = true;
                    }

                    if (IsDuringBuilding())
                    {
                        IsObjectReadyToBuild = true;
                    }
                }
                BackgroundClickAction?.Invoke();
            }
            else if (InputManager.IsMouseLeftButtonUp || InputManager.IsSubmitDown)
            {
                if (InputManager.IsMouseLeftButtonUp && ExplorationFlagMode && CanHighlightOrSelectSomething())
                {
                    TrySetExplorationFlag();
                }
                else if (RoadDeconstructionMode)
                {
                    if (InputManager.IsMouseLeftButtonUp && IsRoadDeconstructionPathStarted)
                    {
                        PerformRoadDeconstruction();
                    }
                    if (IsRoadDeconstructionReadyToPerform && InputManager.IsMouseLeftButtonUp)
                    {
                        IsRoadDeconstructionPathStarted = true;
                    }
                }
                else if (!RoadDeconstructionMode)
                {
                    // Select the highlighted object from the world:
                    if (TransformReadyToSelect)
                    {
                        if (TransformReadyToSelect != SelectedTransform)
                        {
                            DeselectCurrent();
                            if (!IsStructureHighlightOrSelectionBlocked())
                            {
                                if (CurrentHighlightedTransform && TransformReadyToSelect == CurrentHighlightedTransform) SetSelectedTransform(TransformReadyToSelect);
                                TransformReadyToSelect = null;
                            }
                        }
                        else
                        {
                            CoreEventStructureInstanceSelected.Invoke(null);
                        }
                    }

                    // Focuses the camera on a double-click, within DoubleClickDelay, on the
                    // selected non-citizen object. Decorations get focus on a single click.
                    // Otherwise a camera that is following a different decoration is released.
                    if (CurrentHighlightedTransform && CurrentHighlightedTransform == SelectedTransform && SelectedTransform.GetComponentInParent<IVisibleCitizen>() == null
                        && ((Time.unscaledTime - LastLeftMouseClickTimeStamp <= DoubleClickDelay) || SelectedTransform.GetComponentInParent<IVisibleDecoration>() != null))
                    {
                        targetCamera.SetTarget(CurrentHighlightedTransform, false, false, true);
                    }
                    else if (targetCamera.targetFollow && targetCamera.targetFollow != CurrentHighlightedTransform && targetCamera.targetFollow.GetComponentInParent<IVisibleDecoration>() != null)
                    {
                        targetCamera.ResetTarget(false);
                    }
                    
                    // A release builds, except in path-line mode before the path has started. The
                    // remove-then-add keeps exactly one submit subscription while building.
                    if (InputManager.IsMouseLeftButtonUp && (BuildingShapeType != EBuildingShapeType.PathLine || IsObjectToBuildPathStarted))
                    {
                        BuildReadyObject();
                    }
                    else
                    {
                        if (IsDuringBuilding())
                        {
                            InputManager.UISubmitButtonDown -= OnUISubmitDownToConstruct;
                            InputManager.UISubmitButtonDown += OnUISubmitDownToConstruct;
                        }
                        else
                        {
                            InputManager.UISubmitButtonDown -= OnUISubmitDownToConstruct;
                        }
                    }
                    // This runs after the build check above, so in path-line mode the first
                    // release only starts the path and the second release builds.
                    if (IsObjectReadyToBuild && InputManager.IsMouseLeftButtonUp && BuildingShapeType == EBuildingShapeType.PathLine) IsObjectToBuildPathStarted = true;
                }
            }
            else if (!InputManager.IsMouseLeftButton)
            {
                TransformReadyToSelect = null;
                if (BuildingShapeType != EBuildingShapeType.PathLine)
                {
                    CancelObjectReadyToBuild();
                }
                else if (IsObjectReadyToBuild && StructureBuildingStartTile != null && ObjectToBuildList != null && ObjectToBuildList.Count > 0)
                {
                    IsObjectToBuildPathStarted = true;
                }
                if (RoadDeconstructionMode && IsRoadDeconstructionReadyToPerform && RoadDeconstructionStartTile != null && !ProposedPositionsFromFindPath.IsNullOrEmpty())
                {
                    IsRoadDeconstructionPathStarted = true;
                }
                if (InputManager.IsCancel && !cancelBuilding)
                {
                    CancelBuilding(true);
                    DeselectCurrent();
                    ClearCurrentHighlightedRenderersEmission();
                }
            }
            else if (InputManager.IsMouseLeftButton)
            {
                if (BuildingShapeType == EBuildingShapeType.PathLine && IsObjectReadyToBuild && StructureBuildingStartTile != null && ObjectToBuildList != null && ObjectToBuildList.Count > 0)
                {
                    IsObjectToBuildPathStarted = true;
                }
                if (RoadDeconstructionMode && IsRoadDeconstructionReadyToPerform && RoadDeconstructionStartTile != null && !ProposedPositionsFromFindPath.IsNullOrEmpty())
                {
                    IsRoadDeconstructionPathStarted = true;
                }
            }
            if (SelectedTransform)
            {
                // Selected renderers that were destroyed are filtered out before their emission is
                // updated.
                SelectedRenderers = SelectedRenderers.Where(renderer => renderer != null).ToList();
                if (SelectedRenderers.Count > 0)
                {
                    UpdateSelectedRendererEmission(true, SelectedBuildingColor);
                }
            }
            // Per-frame build state is reset before the phase updates below rebuild it.
            MaterialsForNewBuilds.ClearSet();
            AllowBuildNow = true;
            TryClearInteractionPixelsForAllSections();
            if (RoadDeconstructionMode)
            {
                DeconstructionPhaseUpdate();
            }
            else
            {
                CancelRoadDeconstructionReadyToPerform();
            }
            if (IsDuringBuilding() && IsSomethingChosenToBuild())
            {
                BuildingPhaseUpdate();
            }
            else
            {
                CancelDragBuilding();
            }
            // The sub-controllers are ticked only after this frame's highlight and selection are
            // settled.
            UpdateViewElementsEmission();
            HeatmapController.OnUpdate();
            DepositGroupSelectionController.OnUpdate();
            ExplorationPointsSelectionController.OnUpdate();
            ClusterDivideSelectionController.OnUpdate();
            ClusterController.OnUpdate();
            if (CurrentHighlightedTransform && SelectedTransform != CurrentHighlightedTransform && CurrentHighlightedRenderers.Count > 0)
            {
                // The highlight glow is the highlight color scaled to 10%, with alpha kept. For
                // example, a red of 0.8 becomes 0.08.
                var emissiveAmplitude = 0.1f;
                var additionalEmission = new Color(HighlightedBuildingColor.r * emissiveAmplitude, HighlightedBuildingColor.g * emissiveAmplitude, HighlightedBuildingColor.b * emissiveAmplitude, HighlightedBuildingColor.a);
                UpdateCurrentHighlightedRendererEmission(true, additionalEmission);
            }
            // A drag for a non-path shape is cancelled as soon as the left button is no longer
            // held.
            if (BuildingShapeType != EBuildingShapeType.PathLine && !InputManager.IsMouseLeftButton && StructureBuildingStartTile != null)
            {
                CancelDragBuilding();
            }
            var deleteKeyState = InputManager.IsDelete;
            // Delete acts only on the frame the key goes down, compared with PrevDeleteKeyState,
            // which is stored below.
            if (deleteKeyState && deleteKeyState != PrevDeleteKeyState)
            {
                // In arch-test mode with Left Control held and a structure view selected, nothing
                // is demounted. Otherwise the structure on the selected tile, or the selected
                // view's own structure, is demounted unless it is a construction command that is
                // packing.
                if (!PCArchTestController.Instance || !InputManager.IsLeftControl || SelectedTransform.SafeIsUnityNull() || SelectedViewBase is not PCWorldViewStructure)
                {
                    if (SelectedTile != null)
                    {
                        var structureSelectedOnTile = SelectedTile != null && SelectedTile.Content.IsSomeStructure() ? SelectedTile.Content.GetStructure() : null;
                        if (SelectedViewBase is PCWorldViewStructure pwvs && pwvs.Structure) structureSelectedOnTile = pwvs.Structure;
                        if (!structureSelectedOnTile || !(structureSelectedOnTile.GetStructureContent() is PCConstructionCommand constructionCommand && constructionCommand && constructionCommand.IsPackingProcess))
                            WorldObjectController.DemountObject(structureSelectedOnTile, false, false);
                    }
                    // In arch-test mode, a selected decoration without a view base is deselected
                    // and disposed, and the game object of its decoration block is destroyed.
                    if (PCArchTestController.Instance && SelectedTransform != null && SelectedViewBase == null)
                    {
                        var decoration = SelectedTransform.GetComponent<PCDecorationObject>();
                        if (decoration)
                        {
                            DeselectCurrent();
                            var decorationView = decoration.GetComponentInParent<DecorationBlockComponent>();
                            decoration.Dispose();
                            if (decorationView)
                            {
                                Destroy(decorationView.gameObject);
                            }
                        }
                    }
                }
            }
            PrevDeleteKeyState = deleteKeyState;
            
            if (InputManager.IsMouseLeftButtonUp)
            {
                // This timestamp drives the double-click check above on later frames.
                LastLeftMouseClickTimeStamp = Time.unscaledTime;
            }
            // These values are compared with next frame's input and build choice.
            PreviousObjectToBuildRotationIndex = ObjectToBuildRotationIndex;
            PreviousArchetype = GetChosenArchetypeToBuild();
            CanInteractWithBillboards = CheckCanInteractWithBillboards();
            PrevLeftControlState = InputManager.IsLeftControl;
            PrevRightControlState = InputManager.IsRightControl;
        }
    }
}
