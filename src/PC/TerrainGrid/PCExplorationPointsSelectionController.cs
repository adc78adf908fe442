/*
 * Tracks the highlighted and selected exploration points, draws their exploration ranges on the
 * terrain grid, and checks whether a tile may take a new exploration flag. OnUpdate does the
 * per-frame work: it reads mouse input, queues range visuals for the highlighted point, the
 * selected point and, in flag mode, every active flag, then refreshes the tooltip. The terrain
 * grid selection controller's ExplorationFlagMode is shared state: it suppresses selection events,
 * blocks cancelling and changes how the tooltip behaves. Input events are subscribed in Start and
 * unsubscribed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using PC.Logistics;
using PC.UI;
using PC.WorldView;
using Sirenix.OdinInspector;
using UnityEngine;
using VM;
using Zenject;

namespace PC.TerrainGrid
{
	public class PCExplorationPointsSelectionController : SerializedMonoBehaviour
	{
		/// <summary>
		/// Raised with the new selection, or with null on deselect, but never while flag mode is
		/// on.
		/// </summary>
		public event Action<PCLogisticExplorationPoint> NonSerializableEventExplorationPointSelected;

		[Inject] private PCDefaults Defaults;
		[Inject] private PCInput.IInputManager InputManager;
		[Inject] private PCExploreRequestsManager ExploreRequestsManager;
		[Inject] private PCTilesDefinitionsManager TilesDefinitionsManager;
		[Inject] private PCLogisticManager LogisticManager;
		[SerializeField] private PCWorldViewController WorldViewController = default;
		[SerializeField] private PCTerrainGridManager TerrainGridManager = default;
		[SerializeField] private Assets.Scripts.UI.PCTerrainGridVisualisation TerrainGridVisualisation = default;
		[SerializeField] private PCTerrainGridSelectionController TerrainGridSelectionController = default;
		[SerializeField] public VMFixedTooltip ExplorationSelectionTooltip = default;
		public PCLogisticExplorationPoint HighlightedExplorationPoint { get; private set; }
		public PCLogisticExplorationPoint SelectedExplorationPoint;
		/// <summary>
		/// Last tile passed to CanSetExplorationFlag; its definition asset feeds the flag-mode
		/// tooltip.
		/// </summary>
		public PCTerrainGridTile ExplorationTileCandidate;
		/// <summary>
		/// Set when the candidate tile changes, so the next refresh sets up the tooltip again even
		/// though it is already shown.
		/// </summary>
		private bool RefreshExplorationTooltip;
		private float ReadyToCancelSelectedPointStampTime;
		private bool ReadyToCancelSelectedPoint;
		/// <summary>
		/// Set by SelectExplorationPoint and cleared at the end of UpdateInput, so a mouse-up in
		/// the frame that selected a point does not also deselect it.
		/// </summary>
		private bool UpdateWithSelection;
		/// <summary>
		/// Relies on the point type's implicit conversion to bool, as DrawHighlightedRange does.
		/// </summary>
		public bool IsExplorationPointSelected => SelectedExplorationPoint;

		private void Start()
		{
			InputManager.UICancelButtonDown += CancelFlagMode;
			InputManager.CancelFlagButtonDown += CancelHighlightedExplorationPoint;
		}

		/// <summary>
		/// Sets up and shows the tooltip on every call with a non-null point, even one already
		/// highlighted; passing null only clears the highlight and leaves the tooltip as it is.
		/// </summary>
		public void HighlightExplorationPoint(PCLogisticExplorationPoint explorationPoint)
		{
			if (HighlightedExplorationPoint != explorationPoint)
			{
				HighlightedExplorationPoint = explorationPoint;
			}
			if (HighlightedExplorationPoint != null)
			{
				ExplorationSelectionTooltip.Content<PCUITooltipContentExplorationSelection>().Setup(HighlightedExplorationPoint, true, HighlightedExplorationPoint.Tile.DefinitionAsset);
				ExplorationSelectionTooltip.ShowTooltip();
			}
		}

		public void UnhighlightExplorationPoint()
		{
			// Hides the tooltip only when it currently shows this point, so a tooltip set up for
			// another point stays visible.
			if (HighlightedExplorationPoint != null && HighlightedExplorationPoint == ExplorationSelectionTooltip.Content<PCUITooltipContentExplorationSelection>().ExplorationPoint)
			{
				ExplorationSelectionTooltip.HideTooltip();
			}
			HighlightedExplorationPoint = null;
		}

		public void SelectExplorationPoint(PCLogisticExplorationPoint explorationPoint)
		{
			// Runs even when the same point is selected again; the event fires only when the
			// selection actually changes.
			TerrainGridSelectionController.DeselectOtherObjects(this);
			UpdateWithSelection = true;
			if (SelectedExplorationPoint != explorationPoint)
			{
				SelectedExplorationPoint = explorationPoint;
				if (!TerrainGridSelectionController.ExplorationFlagMode)
				{
					NonSerializableEventExplorationPointSelected?.Invoke(explorationPoint);
				}
			}
		}

		private void CancelFlagMode()
		{
            // The tooltip is hidden whatever point it shows.
            TerrainGridSelectionController.ExplorationFlagMode = false;
            ExplorationSelectionTooltip.HideTooltip();
        }

		private void CancelHighlightedExplorationPoint()
		{
			// Cancelling is blocked in flag mode and for points that do not allow it.
			if (HighlightedExplorationPoint != null && HighlightedExplorationPoint.CanBeCanceled && !TerrainGridSelectionController.ExplorationFlagMode)
			{
				HighlightedExplorationPoint.Cancel();
			}
		}

		public void DeselectExplorationPoint()
		{
			SelectedExplorationPoint = null;
			if (!TerrainGridSelectionController.ExplorationFlagMode)
			{
				NonSerializableEventExplorationPointSelected?.Invoke(null);
			}
		}
		
		public void OnUpdate()
		{
			// Input runs before drawing, so a point deselected this frame has no selected range
			// drawn.
			UpdateInput();
			DrawHighlightedRange();
			DrawSelectedRange();
			DrawRangesInExplorationFlagMode();
			RefreshExplorationSelectionTooltip();
		}

		private void RefreshExplorationSelectionTooltip()
		{
			if (TerrainGridSelectionController.ExplorationFlagMode && TerrainGridSelectionController.CanHighlightOrSelectSomething())
			{
				// While shown, the tooltip is only set up again after the candidate tile has
				// changed.
				if (ExplorationSelectionTooltip.IsShown && !RefreshExplorationTooltip)
				{
					return;
				}
				ExplorationSelectionTooltip.Content<PCUITooltipContentExplorationSelection>().Setup(HighlightedExplorationPoint, false, ExplorationTileCandidate?.DefinitionAsset);
				ExplorationSelectionTooltip.ShowTooltip();
				RefreshExplorationTooltip = false;
			}
			else
			{
				// Outside flag mode the tooltip is hidden only when nothing is highlighted, so the
				// highlight tooltip stays up.
				if (ExplorationSelectionTooltip.IsShown && HighlightedExplorationPoint == null)
				{
					ExplorationSelectionTooltip.HideTooltip();
				}
			}
		}

		private void UpdateInput()
		{
			if (InputManager.IsMouseLeftButtonUp && !UpdateWithSelection && TerrainGridSelectionController.CanHighlightOrSelectSomething())
			{
				DeselectExplorationPoint();
			}
			// Right-click deselects on a tap but not on a drag. A press arms the flag and records
			// the time, and a release while armed deselects. While the button is held, moving past
			// the threshold after HoldClickDelay disarms it. Example: delay 0.2, pressed at
			// t=10.0; moving at 10.1 keeps it armed, moving at 10.3 disarms it, and the release
			// does nothing.
			if (InputManager.IsMouseRightButtonUp)
			{
				if (!UpdateWithSelection && ReadyToCancelSelectedPoint && TerrainGridSelectionController.CanHighlightOrSelectSomething())
				{
					DeselectExplorationPoint();
					ReadyToCancelSelectedPoint = false;
				}
			}
			else if (InputManager.IsMouseRightButtonDown)
			{
				if (!ReadyToCancelSelectedPoint)
				{
					ReadyToCancelSelectedPoint = true;
					ReadyToCancelSelectedPointStampTime = Time.unscaledTime;
				}
			}
			else if (!InputManager.IsMouseRightButton)
			{
				ReadyToCancelSelectedPoint = false;
			}
			else if (InputManager.MouseAxisExceedsInteractionThreshold && Time.unscaledTime - ReadyToCancelSelectedPointStampTime > TerrainGridSelectionController.HoldClickDelay)
			{
				ReadyToCancelSelectedPoint = false;
			}
			UpdateWithSelection = false;
		}

		private void DrawHighlightedRange()
		{
			if (HighlightedExplorationPoint)
			{
				DrawExplorationPointVisualRange(HighlightedExplorationPoint, TerrainGridManager.DepositGroupRangeAvailableHighlighted.ColorIndex);
			}
		}

		private void DrawSelectedRange()
		{
			if (!IsExplorationPointSelected)
			{
				return;
			}
			DrawExplorationPointVisualRange(SelectedExplorationPoint, TerrainGridManager.DepositGroupRangeAvailableSelected.ColorIndex);
		}

		private void DrawRangesInExplorationFlagMode()
		{
			if (!TerrainGridSelectionController.ExplorationFlagMode || !TerrainGridSelectionController.CanHighlightOrSelectSomething())
			{
				return;
			}
			foreach (KeyValuePair<PCLogisticExplorationPoint, PCBillboardLabel> activeExplorationFlag in WorldViewController.ActiveExplorationFlags)
			{
				DrawExplorationPointVisualRange(activeExplorationFlag.Key, TerrainGridManager.DepositGroupRangeInView.ColorIndex);
			}
		}

		private void DrawExplorationPointVisualRange(PCLogisticExplorationPoint explorationPoint, int colorIndex)
		{
			// The tile centre's x and z are the grid's horizontal coordinates, and the radius
			// comes from the default exploration range.
			TerrainGridVisualisation.AddVisualRange(explorationPoint.Tile.CenterPosition.x, explorationPoint.Tile.CenterPosition.z, Defaults.Data.ExplorationRange, colorIndex);
		}

		/// <summary>
		/// Records the tile as the candidate, then runs its checks in order. The first failing
		/// check returns false and, with logWarnings, posts a negative notification. Only a tile
		/// that passes every check and has a receiver in reach returns true.
		/// </summary>
		public bool CanSetExplorationFlag(PCTerrainGridTile tile, bool logWarnings = false)
		{
			if (ExplorationTileCandidate != tile)
			{
				ExplorationTileCandidate = tile;
				RefreshExplorationTooltip = true;
			}

			// Blocked if the terrain is closed, or if terrain 0 is still locked and the tile holds
			// a building whose asset is a wall.
			if (TerrainGridSelectionController.TerrainGridController.TerrainRegionAvailabilityController.IsTerrainClosed(tile.ClosedTerrainID)
			    || (!TerrainGridManager.GetState().IsTerrainUnlocked(0)
			        && tile.TryGetStructure(out PCStructureInstance structureInstance)
			        && structureInstance.TryGetBuildableArchetype(out IBuildableArchetype buildable)
			        && buildable is PCBuilding { Asset: { Data: { IsWall: true } } })) 
			{
				if (logWarnings)
				{
					PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_AreaInaccessible_Notification, PCTerrainGridSelectionStatus.StatusType.Negative);
				}
				return false;
			}
			if (!LogisticManager.GetState().CanStartNewLogisticAction)
			{
				if (logWarnings)
				{
					PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScavengeExploreApproachLimitReached, PCTerrainGridSelectionStatus.StatusType.Negative);
				}
				return false;
			}
			// A tile that already holds an exploration point is refused without a message.
			foreach (PCLogisticExplorationPoint explorationPoint in ExploreRequestsManager.GetExplorePoints())
			{
				if (explorationPoint.TilePosIndex == tile.GetLogisticPosition())
				{
					return false;
				}
			}
			bool canExploreTile = true;
			if (tile == null)
			{
				canExploreTile = false;
			}
			else if (tile.DefinitionAsset == TilesDefinitionsManager.GetState().BuildingWallTileDefinition.Asset && !tile.IsOnAvailableRegion(false))
			{
				canExploreTile = false;
			}
			else if (tile.DefinitionAsset.Data.Type == PCDataTilesTuple.EType.TilingMap)
			{
				canExploreTile = false;
			}
			if (!canExploreTile)
			{
				if (logWarnings)
				{
					PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_CrossingDistrictsBorders, PCTerrainGridSelectionStatus.StatusType.Negative);
				}
				return false;
			}
			if (!tile.IsHighRegionAvailable(true))
			{
				if (logWarnings)
				{
					PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_ExploreUnavailableTerrain, PCTerrainGridSelectionStatus.StatusType.Negative);
				}
				return false;
			}
			// With no receiver, the tile is reported as blocked by water when it is neither
			// deep-water reachable nor on the available region. Otherwise it is reported as out of
			// range.
			if (!ExploreRequestsManager.GetClosestReceiverForLogisticPoint(tile, false, false))
			{
				if (!tile.IsDeepWaterReachable() && !tile.IsOnAvailableRegion(true))
				{
					if (logWarnings)
					{
						PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_BlockedByWater, PCTerrainGridSelectionStatus.StatusType.Negative);
					}
					return false;
				}
				canExploreTile = false;
			}
			if (canExploreTile)
			{
				return true;
			}
			if (logWarnings)
			{
				PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_ExploreOutsideRange, PCTerrainGridSelectionStatus.StatusType.Negative);
			}
			return false;
		}

		private void OnDestroy()
		{
			// Skips unsubscribing when no input manager was injected.
			if (InputManager != null)
			{
				InputManager.UICancelButtonDown -= CancelFlagMode;
				InputManager.CancelFlagButtonDown -= CancelHighlightedExplorationPoint;
			}
		}
	}
}
