/*
 * Drives the building-placement preview, the selection of world objects, hover tooltips and road
 * deconstruction on the terrain grid. BuildingPhaseUpdate builds a new SelectionState on each
 * call. It picks a drag shape from the chosen archetype, fits the cursor to the footprint, then
 * passes the state through UpdateObjectToBuildCount and UpdateObjectsToBuild before sending a
 * screen message. LateUpdate runs work deferred by flags such as DoRefreshCurrentSelection and
 * DoRefreshHoverUI, then ticks the tooltip timer and the other controllers. Selection flows from
 * SetSelectedTransform into RefreshCurrentSelection, while DeselectCurrent and DeselectViewBase
 * reset the shared fields SelectedTransform, SelectedViewBase, SelectedRenderers and
 * CurrentHighlightedRenderers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PC.Buildings;
using PC.Citizens;
using PC.Logistics;
using PC.PCInput;
using PC.UI;
using PC.WorldView;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;
using VM;

namespace PC.TerrainGrid
{
	public partial class PCTerrainGridSelectionController : SerializedMonoBehaviour
	{
		#region BUILDING_PHASE
		/// <summary>
		/// Rebuilds the placement preview from scratch each frame; every SelectionState field
		/// starts fresh so nothing leaks between frames.
		/// </summary>
		void BuildingPhaseUpdate()
		{
			var buildingPhase = new SelectionState();
			buildingPhase.shouldShowDistrictMergeWarning = false;
			WorldViewController.RangesHighlightController.RequestRefresh(false, refreshRangeAreaHighlight: true);
			buildingPhase.unitsPerTileScale = TerrainGridController.UnitsPerTile;
			buildingPhase.halfUnitsPerTileScale = buildingPhase.unitsPerTileScale * .5f;
			buildingPhase.chosenArchetypeToBuild = GetChosenArchetypeToBuild();
			buildingPhase.chosenArchetypeToBuildIsRoad = buildingPhase.chosenArchetypeToBuild is PCLogisticRoad;
			buildingPhase.chosenArchetypeAsRoad = buildingPhase.chosenArchetypeToBuild as PCLogisticRoad;
			// The platform check runs only for roads; the short-circuit keeps
			// chosenArchetypeAsRoad, which is null for non-roads, from being dereferenced.
			buildingPhase.chosenArchetypeToBuildIsPlatform = buildingPhase.chosenArchetypeToBuildIsRoad && buildingPhase.chosenArchetypeAsRoad.IsPlatform();
			// Platforms are dragged as a rectangle, other roads follow a path line, and every
			// other archetype drags along a non-diagonal line.
			if (buildingPhase.chosenArchetypeToBuildIsPlatform)
			{
				BuildingShapeType = EBuildingShapeType.Rectangle;
			}
			else if (buildingPhase.chosenArchetypeToBuildIsRoad)
			{
				BuildingShapeType = EBuildingShapeType.PathLine;
			}
			else
			{
				BuildingShapeType = EBuildingShapeType.NonDiagonalLine;
			}
			// The footprint is the archetype size plus the scale bonus on both axes; for example,
			// size (2,3) with a bonus of 1 gives slots (3,4).
			buildingPhase.slots = ((IVisibleArchetype)buildingPhase.chosenArchetypeToBuild).GetSize() + Vector2Int.one * ObjectToBuildScaleBonus;
			// Passing true makes the swap follow ObjectToBuildRotationIndex directly, ignoring the
			// rotation preferred from a nearby tile's content.
			buildingPhase.shouldSwapSlotSize = ShouldSwapSlotSizeForObjectToBuildBecauseOfRotation(true);
			Vector3 cursorPosition = default;
			// A rotated footprint swaps its axes, so (3,4) becomes (4,3). This must happen before
			// the cursor is fitted below, because that fit reads slots.
			if (buildingPhase.shouldSwapSlotSize)
			{
				var slotsCopy = buildingPhase.slots.y;
				buildingPhase.slots.y = buildingPhase.slots.x;
				buildingPhase.slots.x = slotsCopy;
			}
			// Fills clampedCursorPosition, cursorPosition and scaledSlots by ref; cursorPosition
			// picks the tile under the cursor, and the clamped position becomes newPos.
			TerrainGridController.GetFixedCursorPositionByObjectSize(CursorGroundPosition, buildingPhase.slots, buildingPhase.unitsPerTileScale, buildingPhase.halfUnitsPerTileScale, ref buildingPhase.clampedCursorPosition, ref cursorPosition, ref buildingPhase.scaledSlots);
			buildingPhase.newPos = buildingPhase.clampedCursorPosition;
			buildingPhase.currentTile = TerrainGridController.GetSafeTileAtPos(cursorPosition);

			// No status collection is made while the cursor is on the tile flagged to suppress
			// build errors, so a null collection is sent to the screen message below.
			StatusCollection = buildingPhase.currentTile != DoNotShowBuildErrorMessagesForThisTile ? new PCTerrainGridSelectionStatusCollection() : null;
			if (StatusCollection != null)
			{
				StatusCollection.AutoRefresh = false;
			}
			// The suppression flag is dropped once the cursor leaves that tile, so returning to
			// the tile later shows errors again.
			if (DoNotShowBuildErrorMessagesForThisTile != buildingPhase.currentTile)
			{
				DoNotShowBuildErrorMessagesForThisTile = null;
			}

			LastCheckedTile = buildingPhase.currentTile;
			buildingPhase.worldOffsetByX = buildingPhase.scaledSlots.x;
			buildingPhase.worldOffsetByY = buildingPhase.scaledSlots.y;
			// Half of the scaled footprint on each axis; scaledSlots (4,2) gives minimum values
			// (2,1).
			buildingPhase.minValueX = buildingPhase.worldOffsetByX / 2f;
			buildingPhase.minValueY = buildingPhase.worldOffsetByY / 2f;
			buildingPhase.distCurToStartVec = Vector2.zero;
			// Starts as a single copy; UpdateObjectToBuildCount may widen the counts when a
			// line or rectangle is dragged.
			buildingPhase.xCount = 1;
			buildingPhase.yCount = 1;
			// Counts must be settled before UpdateObjectsToBuild, which lays out the previews from
			// them and may raise shouldShowDistrictMergeWarning.
			UpdateObjectToBuildCount(ref buildingPhase);

			UpdateObjectsToBuild(StatusCollection, ref buildingPhase);


			// The district-merge warning replaces the status collection messages for this frame.
			if (buildingPhase.shouldShowDistrictMergeWarning)
			{
				PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_DistrictMerge);
			}
			else
			{
				PCScreenInfo.RequestMessageWithStatusCollection(StatusCollection);
			}
		}
		#endregion // BUILDING_PHASE

		/// <summary>
		/// Refreshes emission only while the building-priority view is active, skipping destroyed
		/// or null entries in the list.
		/// </summary>
		void UpdateViewElementsEmission()
		{
			if (BuildingPriorityView.Value.IsActiveView())
			{
				if (BuildingPriorityViewElements.Count > 0)
				{
					foreach (var structure in BuildingPriorityViewElements)
					{
						if(structure == null) continue;
						structure.UpdateRenderEmissionForBuildingPriorityView();
					}
				}
			}
		}

		#region CURSOR_COLLIDERS_CHECK
		/// <summary>
		/// Returns true only for road archetypes: for a non-platform road, when the tile already
		/// holds a road structure that is not a bridge; for a platform, when the tile already holds
		/// a platform structure. A null or non-road archetype, or a missing tile, gives false.
		/// </summary>
		bool CheckTileAtPositionShouldBeIgnoredDuringBuilding(Vector3 position)
		{
			var selectedBuild = GetChosenArchetypeToBuild();
			if (selectedBuild == null)
			{
				return false;
			}
			if (selectedBuild.GetStructureType() != EStructureType.Road)
			{
				return false;
			}
			var tile = TerrainGridController.GetTileAtPos(position);
			if (tile == null)
			{
				return false; // failsafe
			}
			var tileContent = tile.Content;
			bool chosenArchetypePlatform = (selectedBuild as PCLogisticRoad).IsPlatform();
			if (!chosenArchetypePlatform)
			{
				if (tileContent.IsSomeStructure())
				{
					var structInstance = tileContent.GetStructure(); // PCStructureInstance
					var selectedTileArchetype = structInstance.GetBuildableArchetype() as PCLogisticRoad;
					if (selectedTileArchetype != null)
					{
						// Bridge tiles are not ignored, so platforms can still be placed on a
						// bridge element.
						if (selectedTileArchetype.IsBridge() == false) // allow to add variety of platforms on bridge element
						{
							return true;
						}
					}
				}
			}
			else
			{
				if (tileContent.IsSomePlatformStructure())
				{
					return true;
				}
			}
			return false;
		}
		#endregion // CURSOR_COLLIDERS_CHECK

		/// <summary>
		/// Runs once per raised flag. It records the frame, clears the world interaction pixels,
		/// asks the deposit and cluster controllers to redraw, then lowers the flag.
		/// </summary>
		void TryClearInteractionPixelsForAllSections()
		{
			if (!DoClearInteractionPixelsForAllSections) { return; }
			LastClearInteractionPixelsForAllSectionsAtFrame = Time.frameCount;
			WorldViewController.ClearInteractionPixelsForAllSections();
			DepositGroupSelectionController.MarkToRefreshVisuals();
			ClusterController.MarkToRefreshInteractionTexture();
			DoClearInteractionPixelsForAllSections = false;
		}

		/// <summary>
		/// Emission is turned off before the list is cleared; clearing first would leave the old
		/// renderers glowing.
		/// </summary>
		public void ClearCurrentHighlightedRenderersEmission()
		{
			UpdateCurrentHighlightedRendererEmission(false, Color.black);
			CurrentHighlightedRenderers.Clear();
		}

		#region UI

		/// <summary>
		/// Does nothing outside active play. A deferred selection refresh runs before the build
		/// info lines update, so they see the new selection.
		/// </summary>
		void LateUpdate()
		{
			if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
			{
				return;
			}
			if (DoRefreshCurrentSelection)
			{
				// The flag is lowered before the refresh, which lowers it as well, so a refresh
				// requested during it is not lost for the next frame.
				DoRefreshCurrentSelection = false;
				RefreshCurrentSelection(true);
			}
			foreach (var buildInfoLine in ObjectToBuildList)
			{
				buildInfoLine?.OnLateUpdate();
			}
			if (DoRefreshHoverUI)
			{
				DoRefreshHoverUI = false;
				if (UIController)
				{
					if (IsDuringBuilding())
					{
						// While building, the details view shows the chosen archetype only if it
						// is a building or a road; any other archetype leaves the view as it was.
						var chosenArchetypeToBuild = GetChosenArchetypeToBuild();
						var building = chosenArchetypeToBuild as PCBuilding;
						if (building != null)
						{
							UIController.StructureDetailsView4K?.Refresh(building, MaterialsForNewBuilds);
						}
						else
						{
							var road = chosenArchetypeToBuild as PCLogisticRoad;
							if (road != null)
							{
								UIController.StructureDetailsView4K?.Refresh(road, MaterialsForNewBuilds);
							}
						}
					}
					else
					{
						// With no group selected and the scavenge view shown, the view is hidden.
						// In every other case the view model gets the selected group, which is
						// null when the view is hidden.
						if (DepositGroupSelectionController.IsActiveView || DepositGroupSelectionController.SelectedDepositGroup != null)
						{
							if (DepositGroupSelectionController.SelectedDepositGroup == null && UIController.ScavengeView.IsShown)
							{
								UIController.ScavengeView.Hide();
							}
							else
							{
								UIController.ScavengeViewModel.Set(DepositGroupSelectionController.SelectedDepositGroup);
							}
						}
					}
				}
			}
			// Hover tooltips run only when no joystick is in use or the input mode is keyboard and
			// mouse.
			if (!InputManager.IsJoystick || InputManager.InputMode == EInputMode.KeyboardMouse)
			{
				TryShowOrUpdateTooltipOverCurrentHoveredTransform();
			}
			LogisticManager.RefreshPlatformStructuresToRefreshLadders();
			WorldViewController.OnLateUpdate();
			TerrainGridFogOfWarController.OnLateUpdate();
			TerrainGridRoadsDrawerController.OnLateUpdate(CurrentHighlightedTileWithObject, SelectedTile);
			PCWorldViewStructure.UpdateAllWaitingPrefabModificators();
			// Only live, active bridge visuals are updated, then the set is cleared so each mark
			// triggers a single update.
			foreach (var item in PCWorldViewBridgeVisualController.MarkedToUpdate)
			{
				if (item && item.gameObject.activeSelf)
				{
					item.UpdateVisualization();
				}
			}
			PCWorldViewBridgeVisualController.MarkedToUpdate.Clear();
		}

		/// <summary>
		/// ShowTooltipForBuildingCounter counts down in unscaled time; a value of 0.5 at 0.016 s
		/// per frame reaches zero after about 32 frames. If the counter crosses zero while a
		/// building is hovered, the tooltip is flagged and justSetupTooltip forces its content to
		/// be built in the same frame. Otherwise TryHideTooltipForBuilding runs, which acts only
		/// once a tooltip has been flagged to show.
		/// </summary>
		void TryShowOrUpdateTooltipOverCurrentHoveredTransform()
		{
			var hasHoverOnBuilding = CurrentHighlightedTransform != null && CurrentHighlightedViewBase != null;
			var justSetupTooltip = false;
			if (ShowTooltipForBuildingCounter > 0f)
			{
				ShowTooltipForBuildingCounter -= Time.unscaledDeltaTime;
				if (hasHoverOnBuilding && ShowTooltipForBuildingCounter <= 0f)
				{
					ShowTooltipForBuildingCounter = 0f;
					if (ShowTooltipForBuilding == false)
					{
						ShowTooltipForBuilding = true;
						justSetupTooltip = true;
					}
				}
				else
				{
					TryHideTooltipForBuilding();
				}
			}
			if (ShowTooltipForBuilding)
			{
				if (CurrentHighlightedTransform != null && CurrentHighlightedViewBase != null)
				{
					// Content is rebuilt only on first show or when the billboards ask for it, and
					// that request is consumed here.
					if (justSetupTooltip || (CurrentHighlightedViewBase.HaveBillboards && CurrentHighlightedViewBase.Billboards.ShouldUpdateTooltip))
					{
						if (CurrentHighlightedViewBase.HaveBillboards)
						{
							CurrentHighlightedViewBase.Billboards.ShouldUpdateTooltip = false;
						}
						if (UIController)
						{
							if (CurrentHighlightedViewBase is PCWorldViewStructure viewStructure && WorldViewController.TryGetStructureTooltipInfo(viewStructure, out var title, out var additionalInfo, out var header, out var info, out var isOneLiner))
							{
								SetupStructureTooltip(title, additionalInfo, header, info, isOneLiner);
								TooltipForBuildingShowed = true;
							}
						}
					}
					// If no content was ever set up, for example a non-structure view or no
					// tooltip info, the pending tooltip is dropped.
					if (!TooltipForBuildingShowed)
					{
						TryHideTooltipForBuilding();
					}
				}
				else
				{
					TryHideTooltipForBuilding();
				}
			}
		}

		/// <summary>
		/// Yields to a hovered billboard that shows its own tooltip. The prefab is swapped only
		/// when it differs, and OnHide is removed before it is added, so exactly one handler stays
		/// attached.
		/// </summary>
		void SetupStructureTooltip(string title, string additionalInfo, string header, string description, bool isOneLiner)
		{
			if (PCUIBillboard.CurrentHoveredBillboard != null)
			{
				if (PCUIBillboard.CurrentHoveredBillboard.IsTooltipEnabled)
				{
					return;
				}
			}
			var tooltipPrefab = isOneLiner ? OneLinerTooltipContent : UniversalTooltipContent;
			if (StructureTooltip.GetContentPrefab() != tooltipPrefab)
			{
				StructureTooltip.SetContentPrefab(tooltipPrefab);
			}
			StructureTooltip.ShowTooltip(null);
			StructureTooltip.Content<VMDescriptiveTooltipContent>().Setup(title, additionalInfo, header, description);
			StructureTooltip.OnHide -= TryHideTooltipForBuilding;
			StructureTooltip.OnHide += TryHideTooltipForBuilding;
		}

		/// <summary>
		/// Acts only when a tooltip was flagged. Unsubscribing before HideTooltip means an OnHide
		/// raised by that call cannot re-enter this method.
		/// </summary>
		void TryHideTooltipForBuilding()
		{
			if (UIController && ShowTooltipForBuilding)
			{
				StructureTooltip.OnHide -= TryHideTooltipForBuilding;
				if (TooltipForBuildingShowed)
				{
					StructureTooltip.HideTooltip();
				}
				CancelShowTooltipForBuilding();
			}
		}

		public void CancelShowTooltipForBuilding()
		{
			ShowTooltipForBuildingCounter = 0f;
			ShowTooltipForBuilding = false;
			TooltipForBuildingShowed = false;
		}
		#endregion // UI

		#region BUILD_CONTROLS

		/// <summary>
		/// Interaction pixels are marked for clearing only if a drag had started or a last tile was
		/// recorded; the drag state and unreachable-tile cache are then reset.
		/// </summary>
		void CancelDragBuilding()
		{
			if (StructureBuildingStartTile != null || LastStructureToBuildTile != null)
			{
				MarkToClearInteractionPixelsForAllSections();
			}
			StructureBuildingStartTile = null;
			UnreachableTilesForCurrentPathFindWithTileGroundCheck.Clear();
			LastStructureToBuildTile = null;
			IsObjectToBuildPathStarted = false;
		}

		public void SetRoadDeconstructionMode(bool modeActive)
		{
			if (modeActive == false)
			{
				CancelRoadDeconstructionMode();
			}
			else
			{
				StartRoadDeconstructionMode();
			}
		}

		/// <summary>
		/// Does nothing if the mode is already on. Otherwise it cancels any building and the
		/// current selection before the logistic manager enables the mode.
		/// </summary>
		public void StartRoadDeconstructionMode()
		{
			if (RoadDeconstructionMode) return;
			if (IsDuringBuilding())
			{
				CancelBuilding(true);
			}
			DeselectCurrent();
			LogisticManager.SetRoadDeconstructionMode(true, true);
		}

		/// <summary>
		/// Mirrors CancelDragBuilding for the deconstruction drag, but only while deconstruction
		/// mode is on.
		/// </summary>
		public void CancelRoadDeconstructionReadyToPerform()
		{
			if (RoadDeconstructionMode == false) return;

			if (RoadDeconstructionStartTile != null || LastRoadDeconstructionTile != null)
			{
				MarkToClearInteractionPixelsForAllSections();
			}
			RoadDeconstructionStartTile = null;
			LastRoadDeconstructionTile = null;
			IsRoadDeconstructionPathStarted = false;
			IsRoadDeconstructionReadyToPerform = false;
		}

		/// <summary>
		/// The drag state is reset first, then the logistic manager turns the mode off.
		/// </summary>
		public void CancelRoadDeconstructionMode()
		{
			if (RoadDeconstructionMode == false) return;
			CancelRoadDeconstructionReadyToPerform();
			LogisticManager.SetRoadDeconstructionMode(false, true);
		}

		#endregion //BUILD_CONTROLS
		#region SOME_HELPERS
		/// <summary>
		/// Returns height 0 when there is no buildable to place.
		/// </summary>
		public float GetNewTerrainHeightForObjectToBuild(IBuildableArchetype buildable, Vector3 pos, bool shouldSwapSlotSize, PCTerrainGridTile tileUnder, int rotationIndex)
		{
			if (buildable != null)
			{
				return TerrainGridController.GetNewTerrainHeightForNewObject(buildable, pos, shouldSwapSlotSize, tileUnder, this.ObjectToBuildScaleBonus, rotationIndex);
			}
			return 0;
		}
		#endregion // SOME_HELPERS

		#region SELECTION

		/// <summary>
		/// Notifies the view, then resets its mesh colour only when it is not also the hovered
		/// view, so the hover highlight survives. For structures with an instance it raises
		/// StructureDeselectedEvent and, on the same condition, removes the locked-deposit
		/// billboard.
		/// </summary>
		void DeselectViewBase()
		{
			if (SelectedViewBase == null)
			{
				return;
			}

			SelectedViewBase.SelectionChangedEvent?.Invoke(false);

			// if the selection is a different transform to the currently highlighted, reset the mesh color
			if (!CurrentHighlightedTransform || SelectedViewBase != CurrentHighlightedViewBase)
			{
				SelectedViewBase.TryResetMeshColor();
			}

			if (SelectedViewBase is PCWorldViewStructure selectedStructure)
			{
				if (selectedStructure.ExistStructureInstance)
				{
					StructureDeselectedEvent?.Invoke(selectedStructure.Structure);

					if (!CurrentHighlightedTransform || SelectedViewBase != CurrentHighlightedViewBase)
					{
						selectedStructure.Billboards.RemoveBillboard(EBillboardType.Information, TerrainGridManager.BillboardIconsCollection.DepositLockedForScavengeIcon);
					}
				}
			}
			SelectedViewBase = null;
		}

		/// <summary>
		/// The sender's own kind of selection is skipped, so a controller that calls this keeps its
		/// own selection.
		/// </summary>
		public void DeselectOtherObjects(object sender)
		{
			DeselectCurrent();
			if (!(sender is PCExplorationPointsSelectionController))
			{
				if (ExplorationPointsSelectionController.SelectedExplorationPoint != null)
				{
					ExplorationPointsSelectionController.DeselectExplorationPoint();
				}
			}
			if (!(sender is PCDepositGroupSelectionController))
			{
				if (DepositGroupSelectionController.SelectedDepositGroup != null)
				{
					DepositGroupSelectionController.CancelAreaSelection();
				}
			}
		}

		public void DeselectCurrent()
		{
			if (SelectedTransform)
			{
				var cap = SelectedTransform.GetComponent<PCBaseCapsule>();
				if (cap)
				{
					cap.OnCancelSelection();
				}

				SelectedTile = null;
				SelectedTransform = null;

				if (NeedsFilterView.Value.IsActiveView())
				{
					PCHeatmapController.MarkToRefresh();
				}
				else
				{
					DepositGroupSelectionController.MarkToRefreshVisuals();
				}

				// Emission on the selection goes off. If the highlighted renderers belonged to it
				// and nothing is hovered now, they are forgotten; if the hovered object is the
				// selection, the hover emission is restored.
				if (SelectedRenderers.Any())
				{
					UpdateSelectedRendererEmission(false, Color.black);
					if (CurrentHighlightedRenderers.Any() && !CurrentHighlightedTransform && SelectedRenderers.Contains(CurrentHighlightedRenderers.First()))
					{
						CurrentHighlightedRenderers.Clear();
					}
					else if (CurrentHighlightedTransform && CurrentHighlightedViewBase == SelectedViewBase)
					{
						UpdateCurrentHighlightedRendererEmission(true, HighlightedBuildingColor);
					}
					SelectedRenderers.Clear();
				}
			}
			// Runs after the renderer handling, because that branch compares against
			// SelectedViewBase, which this call nulls. The deselect events and range refresh below
			// fire even when nothing was selected.
			DeselectViewBase();
			EventCapsuleDeselected?.Invoke();
			EventMovingBuildingInstanceDeselected?.Invoke();
			EventPierTransportInstanceDeselected?.Invoke();
			ReadyToDeselectSelectedTransform = false;
			WorldViewController.RangesHighlightController.RequestRefresh(true, refreshRangeAreaHighlight: true);
		}

		/// <summary>
		/// With onlyBuildings, citizens, decorations and exploration points yield null. Otherwise
		/// the view base transform wins, then a parent tagged targetsTag, then the raw selected
		/// transform, which may itself be null.
		/// </summary>
		public Transform GetCurrentSelection(bool onlyBuildings)
		{
			if (onlyBuildings)
			{
				if (IsCitizenSelected(out _)) { return null; }
				if (IsDecorationSelected(out _)) { return null; }
				if (ExplorationPointsSelectionController.IsExplorationPointSelected) { return null; }
			}
			if (SelectedTransform)
			{
				if (SelectedViewBase)
				{
					return SelectedViewBase.transform;
				}
				var parent = SelectedTransform.transform.parent;
				if (parent && parent.tag.Equals(targetsTag))
				{
					return SelectedTransform.parent;
				}
			}
			return SelectedTransform;
		}

		/// <summary>
		/// Linear search over created world views; the first view whose structure matches is
		/// selected, and no match leaves the selection unchanged.
		/// </summary>
		public void SelectStructure(PCStructureInstance structureInstance)
		{
			if (!structureInstance) { return; }

			foreach (var viewStructure in WorldViewConstructor.CreatedWorldViews)
			{
				if (viewStructure.Structure == structureInstance)
				{
					SetSelectedTransform(viewStructure.transform);
					break;
				}
			}
		}

		public void SetSelectedTransform(Transform transformToSelect)
		{
			// The previous view base is captured before DeselectCurrent nulls it, so
			// RefreshCurrentSelection can tell a new structure apart from a reselection. A null
			// target acts as a plain deselect.
			Get_Main_RTS_Camera.ResetTarget(instant: true);

			var lastSelectedViewBase = SelectedViewBase;

			if (SelectedTransform != null)
			{
				DeselectCurrent();
			}

			if (transformToSelect == null)
			{
				return;
			}

			if (NeedsFilterView.Value.IsActiveView())
			{
				PCHeatmapController.MarkToRefresh();
			}

			if (DepositGroupSelectionController.SelectedDepositGroup != null)
			{
				DepositGroupSelectionController.CancelAreaSelection();
			}

			if (ExplorationPointsSelectionController.SelectedExplorationPoint != null)
			{
				ExplorationPointsSelectionController.DeselectExplorationPoint();
			}

			SelectedTransform = transformToSelect;

			RefreshCurrentSelection(true, lastSelectedViewBase);
		}

		/// <summary>
		/// The refresh is deferred to the next LateUpdate.
		/// </summary>
		public void MarkToRefreshCurrentSelection()
		{
			DoRefreshCurrentSelection = true;
		}

		public bool TryDemountRoadIfExist(Transform targetTransform)
		{
			if (!RoadDeconstructionMode || targetTransform == null) return false;

			return TryDemountRoadAtPosIfExist(targetTransform.position);
		}

		public bool TryDemountRoadAtPosIfExist(Vector3 position)
		{
			if (!RoadDeconstructionMode) return false;
			var demountTile = TerrainGridController.GetTileAtPos(position);
			return TryDemountRoadAtTileIfExist(demountTile);
		}

		/// <summary>
		/// Only non-platform road structures are demounted; the deconstruction event fires and true
		/// is returned after the demount.
		/// </summary>
		public bool TryDemountRoadAtTileIfExist(PCTerrainGridTile tile)
		{
			if (!RoadDeconstructionMode || tile == null)
				return false;

			if (tile.TryGetStructure(out var structure) && structure)
			{
				if (structure.GetBuildableArchetype() is PCLogisticRoad roadArchetype && !roadArchetype.IsPlatform())
				{
					TerrainGridController.DemountObjectAtTile(tile);
					CoreEventRoadDeconstructionStarted.Invoke();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// lastSelectedViewBase defaults to the current view before DeselectViewBase clears it.
		/// Renderers come from the view base hierarchy when one exists, otherwise from the selected
		/// transform.
		/// </summary>
		void RefreshCurrentSelection(bool withUI = false, PCWorldViewBase lastSelectedViewBase = null)
		{
			var forceSelectTarget = false;
			DoRefreshCurrentSelection = false;
			if (lastSelectedViewBase == null)
			{
				lastSelectedViewBase = SelectedViewBase;
			}
			DeselectViewBase();
			if (SelectedTransform == null)
			{
				return;
			}
			SelectedViewBase = SelectedTransform.GetComponentInParent<PCWorldViewBase>();
			SelectedViewBase?.SelectionChangedEvent?.Invoke(true);
			SelectedViewBase?.Select();
			var renderers = (SelectedViewBase ? SelectedViewBase.transform : SelectedTransform).GetComponentsInChildren<Renderer>();
			SelectedRenderers.Clear();
			SelectedRenderers.AddRange(renderers);

			if (SelectedTransform != null && SelectedViewBase != null)
			{
				SelectedTile = SelectedViewBase.TerrainGridTile;
			}
			else
			{
				// Objects without a view base resolve their tile from the world position of the
				// current selection.
				SelectedTile = TerrainGridController.GetTileAtPos(GetCurrentSelection(false).position);
			}

			if (withUI && UIController)
			{
				if (IsCitizenSelected(out var visibleCitizen))
				{
					if (visibleCitizen.GetCitizen())
					{
						CitizenView.Value.Initialize();
						CitizenView.Value.ShowCitizen(visibleCitizen);
					}
					else if (!PCArchTestController.Instance)
					{
						Debug.LogWarning(visibleCitizen + " hasn't citizen!");
					}
				}
				else if (!IsDecorationSelected(out var decoration))
				{
					if (SelectedViewBase)
					{
						// A structure with marked events runs its billboard click instead of
						// opening details, and forceSelectTarget makes the selection transient: it
						// is deselected at the end.
						if (SelectedViewBase is PCWorldViewStructure viewStructure && viewStructure.AnyEventsMarkedOnStructure)
						{
							viewStructure.CallEventOnBillboardClick();
							forceSelectTarget = true;
						}
						else if (!UIController.StructureDetailsView4K.IsShown)
						{
							UIController.StructureDetailsView4K?.Setup(SelectedViewBase);
						}
						var region = UIController.StructureDetailsView4K.GetComponent<PCUIRegion>();
						if (region && InputManager.IsJoystick) region.EnterRegionInFirstView();
					}
					else
					{
						UIController.StructureDetailsView4K?.Setup(SelectedTile);
					}
				}
			}

			if (SelectedViewBase)
			{
				if (NeedsFilterView.Value.IsActiveView())
				{
					PCHeatmapController.MarkToRefresh();
				}
				SelectedViewBase.SetInteractionMeshColor(PCWorldViewController.EInteractionState.Selected);

				if (SelectedViewBase is PCWorldViewStructure)
				{
					var structureInstance = (SelectedViewBase as PCWorldViewStructure).Structure;
					StructureSelectedEvent?.Invoke(structureInstance);
					CoreEventBuildingHoverStopped.Invoke();
					AddBillboardToViewBaseIfItsDepositWithLockedTech(SelectedViewBase);

					// StructureSelectedEvent fires on every refresh, but the core selection events
					// fire only when the view base actually changed.
					if (lastSelectedViewBase != SelectedViewBase)
					{
						CoreEventStructureSelected.Invoke(structureInstance.GetBuildableArchetype());
						CoreEventStructureInstanceSelected.Invoke(structureInstance);
					}
				}
			}
			var cap = SelectedTransform.GetComponent<PCBaseCapsule>();

			if (cap)
			{
				cap.OnSelectionSubmited();
				if (cap is PCMovingBuildingCapsule movingBuildingCap)
				{
					var movingBuildingInstance = movingBuildingCap.GetMovingBuildingInstance;
					EventMovingBuildingInstanceSelected?.Invoke(movingBuildingInstance);
				}
				if (cap is PCPierTransportCapsule pierTransportCap)
				{
					var pierTransportInstance = pierTransportCap.PierTransportInstance;
					EventPierTransportInstanceSelected?.Invoke(pierTransportInstance);
				}
				EventCapsuleSelected?.Invoke(cap);
			}

			// Deselection waits until all selection and capsule events have fired, so listeners
			// still see the full selection.
			if (forceSelectTarget)
			{
				DeselectCurrent();
			}
		}

		/// <summary>
		/// Setup runs only when the view exists, is forced or not yet set up, is shown for this
		/// structure, and, while building, at most one object is being placed.
		/// </summary>
		public void RefreshStructureDetailsView(PCWorldViewStructure viewStructure, bool forceRefresh = false)
		{
			if (BuildingDetailsView == null)
			{
				return;
			}
			if (!forceRefresh && BuildingDetailsView.WasSetup) { return; }
			if (BuildingDetailsView.IsShown && IsStructureCurrentlySelected(viewStructure.Structure))
			{
				if (!IsDuringBuilding() || ObjectToBuildList.Count <= 1)
				{
					BuildingDetailsView.Setup(viewStructure.Structure, viewStructure.TerrainGridTile.Content.GetResource());
				}
			}
		}
		#endregion //SELECTION

		#region DURING_BUILDING_HELPERS

		/// <summary>
		/// The rotation fix applies only while building and before a drag start tile is set.
		/// </summary>
		bool CanPreferRotationIndexFixForObjectToBuild()
		{
			return IsDuringBuilding() && StructureBuildingStartTile == null;
		}

		/// <summary>
		/// Adopts the rotation of content on the nearest best tile; otherwise it uses the player's
		/// chosen rotation index.
		/// </summary>
		public int GetPreferredRotationIndexForObjectToBuild()
		{
			if (CanPreferRotationIndexFixForObjectToBuild() && NearBestTileForObjectToBuild != null && NearBestTileForObjectToBuild.Content.IsSomeContent())
			{
				return NearBestTileForObjectToBuild.Content.GetContentRotationIndex();
			}
			return ObjectToBuildRotationIndex;
		}

		bool ShouldSwapSlotSizeForObjectToBuildBecauseOfRotation(bool ignorePreferred = false)
		{
			if (ignorePreferred)
			{
				return PCTerrainGridController.ShouldSwapSlotSizeForObjectBecauseOfRotationIndex(ObjectToBuildRotationIndex);
			}
			{
				return PCTerrainGridController.ShouldSwapSlotSizeForObjectBecauseOfRotationIndex(GetPreferredRotationIndexForObjectToBuild());
			}
		}
		#endregion // DURING_BUILDING_HELPERS
	}
}
