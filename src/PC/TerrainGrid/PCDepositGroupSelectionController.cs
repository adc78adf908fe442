/*
 * Drives the player's scavenging interaction on the terrain grid: choosing an area, creating
 * deposit groups from it, and selecting, highlighting, moving, resizing and removing existing
 * groups. Each frame another object calls OnUpdate, which reads mouse, submit and delete input,
 * handles a press-and-release to confirm and a short right click to cancel, and changes the circle
 * range by Control plus scroll wheel. It then calls ScavengePhaseUpdate, which builds the proposed
 * area, tests the deposits inside it, posts notifications and tooltips, and on the final phase
 * creates a group through ConfirmScavenge. The same pass draws range circles and emission tints
 * for existing groups. Most public calls only set ForceScavengeHighlightsAndBillboardsRefresh, and
 * the next ScavengePhaseUpdate uses and clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using I2.Loc;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using Zenject;
using VM;
using VM.MVVM;
using PC;
using PC.Buildings;
using PC.Extensions;
using PC.Logistics;
using PC.TechTree;
using PC.UI;
using PC.WorldView;
using PC.PCInput;
using PC.Citizens;
using PC.TerrainGrid;
using UnityEngine.Serialization;
using UnityEngine.Rendering;

namespace PC.TerrainGrid
{
/// <summary>
/// Unity never calls OnUpdate by itself because it is not a Unity message name, so none of the
/// per-frame selection logic runs unless another component calls it.
/// </summary>
public class PCDepositGroupSelectionController : SerializedMonoBehaviour
{
	#region INSPECTOR
	[SerializeField]
	private PCTerrainGridSelectionController TerrainGridSelectionController = default;
	[SerializeField]
	public PCTerrainGridController TerrainGridController = default;
	[SerializeField]
	
	
	private PCWorldViewConstructor WorldViewConstructor = default;
	[SerializeField]
	private Assets.Scripts.UI.PCTerrainGridVisualisation TerrainGridVisualisation = default;
	public bool DepositBillboardsEnabled = false;
	public bool ManipulateDpositGroupSizeEnabled = false;
	/// <summary>
	/// CircleItr is an index into Defaults.Data.ScavengeRange and is kept between these bounds.
	/// With three entries it runs from 0 to 2. MaxCircleItrRange reads Defaults, so Defaults must
	/// be assigned before Awake uses it.
	/// </summary>
	private int MinCircleItrRange => 0;
	private int MaxCircleItrRange => Defaults.Data.ScavengeRange.Length - 1;
	private int CircleItr = 0;
	[SerializeField]
	private PCDefaults Defaults = null;
	[SerializeField]
	private PCTerrainGridManager TerrainGridManager = null;
	[SerializeField, Inject]
	private PCDepositGroupManager DepositGroupManager = null;
	[Inject] private PC.PCScavengeRequestsManager ScavengeRequestsManager;
	[Inject] private PC.TechTree.PCTechTreeManager TechTreeManager;
	[Inject] private PC.Logistics.PCLogisticManager LogisticManager;

	/// <summary>
	/// Emission tints for deposit views. The candidate loop in ScavengePhaseUpdate picks the
	/// available, collide or highlight flag colour by the area's state. The group pass and the
	/// build-placement pass use the structure, unmanaged and available-structure colours.
	/// </summary>
	public Color DepositGroupAvailableFlagColor	= new Color(0.3f, 0.6f, 1.0f);
	public Color DepositGroupUnavailableFlagColor = new Color(0.6f, 0.3f, 0.2f);
	public Color DepositGroupCollideFlagColor = new Color(0.6f, 0.4f, 0.2f);
	public Color DepositGroupHighlightFlagColor	= new Color(0.3f, 0.8f, 0.3f);
	public Color DepositGroupCurrenManagedFlagColor	= new Color(1.0f, 0.5f, 1.0f);
	public Color DepositGroupSelectedGroupFlagColor	= new Color(1.0f, 0.8f, 0.2f);
	public Color DepositGroupHighlightCurrenManagedFlagColor = new Color(0.9f, 0.7f, 1.0f);
	public Color DepositGroupHighlightAvailableStructureColor = new Color(0.0f, 0.5f, 0.0f);
	public Color DepositGroupHighlightStructureColor = new Color(1.0f, 0.8f, 0.2f);
	public Color DepositGroupHighlightUnmanagedStructureColor = new Color(0.3f, 0.3f, 0.3f);
	[SerializeField]
	public VM.VMFixedTooltip DepositGroupTooltip;
	/// <summary>
	/// Set by StartScavenge and cleared by CancelScavenge. It gates editing, the hold timer and the
	/// full group highlight pass.
	/// </summary>
	[Header("Runtime")]
	public bool IsActiveView;
	/// <summary>
	/// Set only by EnableEditing, and only while IsActiveView is true. IsDuringEditing also counts
	/// a pending move as editing.
	/// </summary>
	private bool IsEditingActive = false;
	/// <summary>
	/// Records whether the scavenge view was already active when MoveDepositGroup started.
	/// OnConfirmingInput uses it to choose between DisableEditing and HideViewEvent.
	/// </summary>
	private bool DepositGroupToMoveInActiveView = false;
	/// <summary>
	/// Set on a left press during editing and by MoveDepositGroup. It stays true only while the
	/// left button is held, and a release with it set runs the final phase.
	/// </summary>
	private bool ReadyToConfirmScavenge;
	/// <summary>
	/// A right click counts as cancel only if the button is released while this flag is still set.
	/// Dragging the mouse past the interaction threshold after HoldClickDelay, for example to move
	/// the camera, clears it.
	/// </summary>
	private float ReadyToCancelScavengeTimeStamp;
	private bool ReadyToCancelScavenge;
	/// <summary>
	/// Grows by unscaled time while the left button is held in the active view. The selection
	/// tooltip appears once it reaches 0.2 seconds, and circle mode raises it to 0.2 straight away
	/// while hovering.
	/// </summary>
	private float HoldCollectionAreaTimer;
	// Scavenge Update concerns two aspect: 
	// either Highlights Material Visibility or Billboards (Accordingly to colors) but Not Visibility of the Deosit Group, it's something else and relies on Events from Collection Area
	// In those references and rules we need to know when to refresh (Activation Or Deactiovation)
	private bool ForceScavengeHighlightsAndBillboardsRefresh;
	/// <summary>
	/// Set by MarkToClearDepositGroupHighlights in the hover-only path. The next
	/// ScavengePhaseUpdate clears every group's highlight before applying new ones, so a hover
	/// highlight lasts only while the hover lasts.
	/// </summary>
	private bool ForceDeactivateDepositGroupHighlights;
	#endregion // INSPECTOR
	#region EVENTS

	/// <summary>
	/// Raised by ChangeSelectedDepositGroup when a group becomes selected.
	/// </summary>
	[field: HideInInspector]
	public event Action<IDepositGroup> DepositGroupSelectedEvent;
	
	/// <summary>
	/// Raised when the selected group changes away. Its delegate is also attached to the selected
	/// group's EventDepositDisposed.
	/// </summary>
	[field: HideInInspector]
	public event Action<IDepositGroup> DepositGroupDeselectedEvent;

	/// <summary>
	/// Invoked with the current IsActiveView by StartScavenge and CancelScavenge.
	/// </summary>
	[HideInInspector]
	public Action<bool> OnAreaScavengeChangedEvent;
 	[HideInInspector]
	public Action OnDepositGroupMovedEvent;
	/// <summary>
	/// Raised on a cancelling right click, on SelectDepositGroup, and when a move that began
	/// outside the active view ends.
	/// </summary>
	[HideInInspector]
	public Action HideViewEvent;
	#endregion // EVENTS
	#region ReadOnly Data
	/// <summary>
	/// Changed only through HighlightDepositGroup and UnhighlightDepositGroup. The selected field
	/// below is changed only through ChangeSelectedDepositGroup.
	/// </summary>
	private IDepositGroup _HighlightedDepositGroup;
	private IDepositGroup _SelectedDepositGroup;
	public IDepositGroup HighlightedDepositGroup => _HighlightedDepositGroup;
	public IDepositGroup SelectedDepositGroup => _SelectedDepositGroup;
	/// <summary>
	/// Set by MoveDepositGroup. While it is set, IsDuringEditing is true in the active view and
	/// CircleRange is not reloaded from the table. The group itself is disposed only when
	/// ConfirmScavenge creates its replacement.
	/// </summary>
	public PCDepositGroup DepositGroupToMove;
	#endregion // ReadOnly Data
	#region RUNTIME

	/// <summary>
	/// Filled by TerrainGridController.GetAreaTiles through ref and nulled by CancelAreaSelection.
	/// While it is null, the selection bounds are not computed.
	/// </summary>
	private List<PCTerrainGridTile> AreaSelectionTiles;
	/// <summary>
	/// The start tile is the first press, or in circle mode the tile under the cursor. The end tile
	/// is set only when the final phase accepts the area.
	/// </summary>
	public PCTerrainGridTile AreaSelectionStartTile, AreaSelectionEndTile;
	/// <summary>
	/// Last proposed end tile that triggered a refresh, so holding the cursor on one tile does not
	/// queue a refresh every frame.
	/// </summary>
	private PCTerrainGridTile PreviousEndTile;

	/// <summary>
	/// Reset to the cursor tile at the start of every ScavengePhaseUpdate and then possibly snapped
	/// or clamped.
	/// </summary>
	public PCTerrainGridTile AreaSelectionProposedEndTile;

	/// <summary>
	/// Results of PCDepositGroup.GetSelectedData. They are recomputed only on a forced refresh, on
	/// the final phase, or when a list is null.
	/// </summary>
	private List<PCBuildingInstance> SelectedBuildingsToScavenge;
	private List<PCDepositGroup.ResourceData> SelectedResourcesToScavenge;

	private bool ChangingSelectedDepositGroup; // to avoid Billboard Refresh

	/// <summary>
	/// Extra tiles added around the selection rectangle on every side. In circle mode it is loaded
	/// each frame from ScavengeRange[CircleItr]; in rectangle mode it is 0.
	/// </summary>
	public int CircleRange = 0;
	public bool CircleRatherRectangle = true;
	/// <summary>
	/// Stays true from a successful final phase until CancelAreaSelection. The four flags below are
	/// reset at the start of each ScavengePhaseUpdate.
	/// </summary>
	public bool IsSelectionConfirmed;
	public bool NotAvaiableRegionSelected;
	public bool NotAvaiableToGather;
	public bool IsSomeDepositInNewArea;
	public bool IsCollideWithAnotherDeposit;

	#region Input
	private float LastKeypadPlusButtonTimeStamp;
	private float LastKeypadMinusButtonTimeStamp;
	[Inject]
	private PC.PCInput.IInputManager InputManager = null;
	#endregion // Input
	[Inject] private IGameManager GameManager = null;
	[Inject] private VMSerializableScriptableObject.VMGenericFactory GenericFactory;
	public PCUIController UIController;
	/// <summary>
	/// Scene events resolved by Zenject id: the first is invoked after a group is created, the
	/// second when the final phase falls through to failure.
	/// </summary>
	[Inject(Id = "CoreEventScavengingStarted")] private VMEventVoid CoreEventScavengingStarted;
	[Inject(Id = "CoreEventScavengingStartFailed")] private VMEventVoid CoreEventScavengingStartFailed;
	#endregion // RUNTIME
	#region UNITY

	/// <summary>
	/// Subscriptions here are paired one for one with removals in OnDestroy. CircleItr starts at
	/// the last table index, so editing begins with the last ScavengeRange entry.
	/// </summary>
	private void Awake()
	{
		GameManager.EventGameLoaded += OnGameLoaded;
		InputManager.UICancelButtonDown += OnUICancelButtonDown;
		InputManager.CancelFlagButtonDown += OnCancelFlagButtonDown;
		LocalizationManager.OnLocalizeEvent += SetLocalisedKeysCached;

		CircleItr = MaxCircleItrRange;
	}

	private void OnDestroy()
	{
		GameManager.EventGameLoaded -= OnGameLoaded;
		InputManager.UICancelButtonDown -= OnUICancelButtonDown;
		InputManager.CancelFlagButtonDown -= OnCancelFlagButtonDown;
		LocalizationManager.OnLocalizeEvent -= SetLocalisedKeysCached;
		// Resets the tooltip's cached localisation keys, whose cache SetLocalisedKeysCached fills
		// on each localise event.
		PCUITooltipContentDepositGroup.ResetLocalisedKeysCached();
	}
	#endregion UNITY

	private void OnGameLoaded()
	{
		// The load subscription is dropped after the first game load. OnDestroy removes it again,
		// and removing an absent handler from a C# event does nothing.
		GameManager.EventGameLoaded -= OnGameLoaded;
		

		// Null groups are removed first so the loop below never binds handlers to a missing group.
		// Rebinding makes loaded groups report disposal and building removal to this controller.
		DepositGroupManager.ClearNullGroups();
		foreach (var group in DepositGroupManager.Groups)
		{
			RebindEventsToDepositGroup(group);
		}
	}

	/// <summary>
	/// A UI cancel leaves the whole scavenge mode, not only the current area.
	/// </summary>
	private void OnUICancelButtonDown()
	{
		CancelScavenge();
	}

	#region Localisation

	/// <summary>
	/// Refills the tooltip's cached translations each time the language changes.
	/// </summary>
	private void SetLocalisedKeysCached()
	{
		PCUITooltipContentDepositGroup.SetLocalisedKeysCached();
	}
	#endregion Localisation
	#region MarkToRefresh

	/// <summary>
	/// Only sets a flag. The work happens in the next ScavengePhaseUpdate, which clears the flag at
	/// its end, so several marks in one frame cost a single refresh.
	/// </summary>
	public void MarkToRefreshVisuals()
	{
		ForceScavengeHighlightsAndBillboardsRefresh = true;
	}

	public void MarkToClearDepositGroupHighlights()
	{
		ForceDeactivateDepositGroupHighlights = true;
	}

	#endregion MarkToRefresh

	#region Per Frame Update

	/// <summary>
	/// Order matters: input updates the confirm and cancel flags, ScavengePhaseUpdate consumes
	/// them, and only afterwards are the hold timer and circle range updated for the next frame.
	/// </summary>
	public void OnUpdate()
	{
		// While any blocking overlay is shown, nothing below runs, including ScavengePhaseUpdate,
		// so highlights and selection state freeze.
		if (PCUIBlockingOverlay.IsSomeActive())
			return;

		bool mousePressed = InputManager.IsMouseLeftButtonDown;

		{
			// A left press during editing starts a new area if none is in progress.
			// CancelAreaSelection first clears the old selection and any selected group, and the
			// timer restarts from 0.
			if (mousePressed)
			{
				if (TerrainGridSelectionController.CanHighlightOrSelectSomething() && IsDuringEditing())
				{
					if (AreaSelectionStartTile == null)
					{
						HoldCollectionAreaTimer=0f;
						CancelAreaSelection();
						AreaSelectionStartTile = TerrainGridSelectionController.TargetTile;
					}

					ReadyToConfirmScavenge = true;
				}
			}
			else
			{
				// The release or submit frame confirms. OnConfirmingInput checks
				// ReadyToConfirmScavenge before the end of this method clears it.
				if (InputManager.IsMouseLeftButtonUp ||	InputManager.IsSubmitDown)
				{
					OnConfirmingInput(InputManager.IsSubmit);
				}
			} // Else mousePressed
		} // MouseLeft

		{
			// Right click handling. The press records a timestamp, and the release cancels only if
			// the flag survived. During the release, holding the left button in the active view
			// without a move only drops the pending confirm; otherwise the view is hidden.
			if (InputManager.IsMouseRightButtonUp)
			{
				if (ReadyToCancelScavenge)
				{
					if (IsActiveView && InputManager.IsMouseLeftButton && DepositGroupToMove == null)
					{
						ReadyToConfirmScavenge=false;
					}
					else
					{
						HideViewEvent?.Invoke();
					}
					// A selected group, or an area being dragged, is dropped by
					// CancelAreaSelection, which also deselects.
					if(SelectedDepositGroup != null || (IsActiveView && InputManager.IsMouseLeftButton))
					{
						CancelAreaSelection();
					}
					ReadyToCancelScavenge = false;
				}
			}
			else if (InputManager.IsMouseRightButtonDown)
			{
				if (!ReadyToCancelScavenge)
				{
					ReadyToCancelScavenge = true;
					ReadyToCancelScavengeTimeStamp = Time.unscaledTime;
				}
			}
			else if (!InputManager.IsMouseRightButton)
			{
				// A release missed while the button was up clears the pending cancel. A drag past
				// the threshold after HoldClickDelay also clears it, so camera drags do not
				// cancel.
				ReadyToCancelScavenge = false;
			}
			else if (InputManager.MouseAxisExceedsInteractionThreshold &&
					 Time.unscaledTime - ReadyToCancelScavengeTimeStamp > TerrainGridSelectionController.HoldClickDelay)
			{
				ReadyToCancelScavenge = false;
			}
		} // MouseRight

		// Runs every frame that is not blocked, not only on clicks, so hover tooltips and
		// highlights follow the cursor.
		ScavengePhaseUpdate();

		if (InputManager.IsMouseLeftButton)
		{
			if(IsActiveView)
			{
				HoldCollectionAreaTimer+= Time.unscaledDeltaTime;
			}
		}
		else
		{
			// Any frame without the left button held clears the pending confirm, so it only
			// carries a single held press.
			ReadyToConfirmScavenge = false;
		}

		if (CircleRatherRectangle)
		{
			int oldCircleRange = CircleRange;

			// Control plus scroll changes the range index only when no confirm is pending, no
			// group is being moved, size manipulation is enabled and editing is on.
			if (!ReadyToConfirmScavenge)
			{
				if (!DepositGroupToMove && ManipulateDpositGroupSizeEnabled && IsEditingActive)
				{
					if (InputManager.IsLeftControl || InputManager.IsRightControl)
						CircleItr += (int)TerrainGridSelectionController.Get_Main_RTS_Camera.ScrollWheel;
				}
			}

			// Example with ScavengeRange {2, 4, 6}: CircleItr 5 clamps to 2, giving CircleRange 6.
			// During a move the range copied by MoveDepositGroup is kept.
			CircleItr = Mathf.Clamp(CircleItr, MinCircleItrRange, MaxCircleItrRange);
			if (!DepositGroupToMove)
				CircleRange = Defaults.Data.ScavengeRange[CircleItr];

			// A changed radius changes which tiles and deposits are covered, so visuals, billboard
			// clusters and billboard groups are all queued for refresh.
			if (oldCircleRange != CircleRange)
			{
				MarkToRefreshVisuals();
				PCBillboardsClusterManager.MarkToRefresh();
				PCUIBillboardsView.MarkToRefreshGroups();
			}
		}
		else
		{
			CircleRange = 0;
		}

		// Delete disposes the selected group and then cancels the area, even when no group is
		// selected.
		if (InputManager.IsDelete)
		{
			RemoveSelectedDepositGroup();
		}
	}

	/// <summary>
	/// Called on left release or submit. allowScavenge lets submit confirm without a held left
	/// press.
	/// </summary>
	public void OnConfirmingInput(bool allowScavenge = false)
	{
		// Outside editing, clicking a tile outside the selected group's area deselects it by
		// cancelling the selection, and nothing is confirmed.
		if (!IsDuringEditing() && TerrainGridSelectionController.CanHighlightOrSelectSomething() && SelectedDepositGroup != null && !SelectedDepositGroup.SelectedArea.IsTileInRange(TerrainGridSelectionController.TargetTile))
		{
			CancelAreaSelection();
			return;
		}

		if (ReadyToConfirmScavenge || allowScavenge)
		{
			if (IsActiveView)
			{
				ScavengePhaseUpdate(isFinalPhase:true);
			}
			// This is reached only when the moved group is still set, meaning the final phase did
			// not create its replacement, because ConfirmScavenge clears DepositGroupToMove on
			// success.
			if(DepositGroupToMove != null && DepositGroupToMoveInActiveView)
			{
				DisableEditing();
			}
			ReadyToConfirmScavenge = false;

			// An unconsumed move is abandoned here. The reference is dropped without disposing, so
			// the original group keeps its place.
			if (DepositGroupToMove != null)
			{
				DepositGroupToMove = null;
				if(!DepositGroupToMoveInActiveView)
				{
					HideViewEvent?.Invoke();
				}
				DepositGroupToMoveInActiveView = false;
			}
		}
	}
	#endregion Per Frame Update
	#region AreaSelection  Scavenging

	/// <summary>
	/// Casts each group to PCDepositGroup to clear the highlight set in the hover-only path of
	/// ScavengePhaseUpdate.
	/// </summary>
	void DeactivateDepositGroupHighlights()
	{
		foreach (var g in DepositGroupManager.Groups)
		{
			(g as PCDepositGroup).SetHighlighted(false);
		}
	}

	/// <summary>
	/// Setup/Process scavenge Phase: AreaSelection or Query of selected data to start scavenge
	/// </summary>
	/// <returns></returns>
	public bool ScavengePhaseUpdate(bool isFinalPhase=false)
	{
		#region Prepare to process Area Selection details including Highlights information by iterating other objects
		// Assigned inside the lambda passed to AreaSelectionTiles.Exists further down.
		PCStructureInstance strTMP; // used by TilesContentIteration

		// Becomes the return value: true when a confirmed selection or a selected group exists
		// after the area pass.
		bool shouldAnyActiveScavengeOrEditBeVisible = false;
		AreaSelectionProposedEndTile = TerrainGridSelectionController.TargetTile;
		if (isFinalPhase)
		{
			MarkToRefreshVisuals();
		}
		// These flags describe only the current call. Every one is recomputed below, and the
		// tooltip and final phase read them.
		NotAvaiableRegionSelected = false;
		NotAvaiableToGather = false;
		IsSomeDepositInNewArea = false;
		IsCollideWithAnotherDeposit = false;

		// The bounds stay 0 unless a start tile, an area tile list and an end tile all exist. On
		// the frame a new start tile is set, the list is still null, so deposits are tested only
		// once GetAreaTiles has filled it.
		bool validTilesSelection = AreaSelectionStartTile != null;
		bool someTileSelected = AreaSelectionTiles != null;
		int minTileX = 0;
		int maxTileX = 0;
		int minTileY = 0;
		int maxTileY = 0;

		// The whole area pass, including creation, needs the scavenge view active or a group
		// selected.
		if (IsActiveView || SelectedDepositGroup != null)
		{
			#region Preparetions of area based on only circle range or more complex corner positions
			// In circle mode the start and proposed end both snap to the cursor tile while the
			// left button is up or a confirm is pending. The area is therefore one centre tile
			// expanded by CircleRange.
			if (IsDuringEditing() && CircleRatherRectangle)
			{
				if (TerrainGridSelectionController.CanHighlightOrSelectSomething() && (!InputManager.IsMouseLeftButton || ReadyToConfirmScavenge) && TerrainGridSelectionController.TargetTile != null)
				{
					if (!PCUIBlockingOverlay.IsSomeActive())
					{
						// We just need center We iterate in other part of Function
						AreaSelectionStartTile = TerrainGridController.GetTile(TerrainGridSelectionController.TargetTile.GlobalIndex_X, TerrainGridSelectionController.TargetTile.GlobalIndex_Y);
						AreaSelectionProposedEndTile = TerrainGridController.GetTile(TerrainGridSelectionController.TargetTile.GlobalIndex_X, TerrainGridSelectionController.TargetTile.GlobalIndex_Y);
						// Raising the timer to the tooltip delay lets the circle-mode tooltip
						// appear at once while hovering, without a held press.
						const float delayToUI = 0.2f;
						if (HoldCollectionAreaTimer < delayToUI)
						{
							HoldCollectionAreaTimer= delayToUI;
						}
					}
				}
				else
				{
					// With no valid target, or while dragging without a pending confirm, the
					// selection is dropped. CancelAreaSelection also deselects any selected group.
					CancelAreaSelection();
				}
			}
			// Re-read because the block above may have set or cleared the start tile.
			validTilesSelection = AreaSelectionStartTile != null;
			someTileSelected = AreaSelectionTiles != null;
			#endregion Preparetions of area based on only circle range or more complex corner positions

			// A factor of 1 leaves the flag colours unchanged where they are multiplied.
			const float BrightnessDependFactorForSlots = 1.0f;
			if (validTilesSelection && someTileSelected)
			{
				PCTerrainGridTile endTile = AreaSelectionEndTile;
				// An unconfirmed area follows the proposed end; a confirmed one keeps its stored
				// end and mirrors it into the proposed tile.
				if (!IsSelectionConfirmed)
				{
					if(!CircleRatherRectangle)
					{
						// Rectangle mode caps the area at MassGatheringMaxCountOfSelectedGridCells
						// by shrinking both sides by the same factor, keeping the start corner
						// fixed.
						if(AreaSelectionProposedEndTile != null && 
							AreaSelectionProposedEndTile != AreaSelectionStartTile)
						{
							var offset = new Vector2Int(AreaSelectionStartTile.GlobalIndex_X - AreaSelectionProposedEndTile.GlobalIndex_X, AreaSelectionStartTile.GlobalIndex_Y - AreaSelectionProposedEndTile.GlobalIndex_Y);
							int offsetX = Mathf.Abs(offset.x);
							int offsetY = Mathf.Abs(offset.y);

							int currentSelectionCount = ((offsetX + 1) * (offsetY + 1));
							int totalMax = Mathf.Max(offsetX, offsetY);

							if(currentSelectionCount > 0 && currentSelectionCount > Defaults.MassGatheringMaxCountOfSelectedGridCells)
							{
								// Example with a cap of 100: start (10,10) and cursor (39,14) give
								// 30x5 = 150 cells. The factor is 10/sqrt(150) ≈ 0.816, so the new
								// side lengths are round(24.5) = 24 and round(4.1) = 4. That is
								// offset (23,3), and 24x4 = 96 cells fits.
								float factor = Mathf.Sqrt(Defaults.MassGatheringMaxCountOfSelectedGridCells)/Mathf.Sqrt(currentSelectionCount);
								if(factor > 1.0f)
									factor = 1.0f;

								var destOffset = new Vector2Int(Mathf.RoundToInt(((float)(offsetX + 1))*factor) - 1, Mathf.RoundToInt(((float)(offsetY + 1))*factor) - 1);
								// Rounding can still exceed the cap, so up to two one-cell trims
								// are made, each on the longer side. On equal sides the first trim
								// takes x and the second takes y.
								if((destOffset.x+1) * (destOffset.y+1) > Defaults.MassGatheringMaxCountOfSelectedGridCells)
								{
									if(destOffset.x >= destOffset.y)
									{
										destOffset.x -= 1;
									}
									else
									{
										destOffset.y -= 1;
									}
								}
								if((destOffset.x+1) * (destOffset.y+1) > Defaults.MassGatheringMaxCountOfSelectedGridCells)
								{
									if(destOffset.y >= destOffset.x)
									{
										destOffset.y -= 1;
									}
									else
									{
										destOffset.x -= 1;
									}
								}

								// The offset sign tells which side of the start the cursor lies
								// on. In the example, offset.x = 10 - 39 < 0, so the end x is 10 +
								// 23 = 33 and the clamped end is (33,13).
								if (offset.x < 0)
								{
									destOffset.x = AreaSelectionStartTile.GlobalIndex_X + destOffset.x;
								}
								else
								{
									destOffset.x = AreaSelectionStartTile.GlobalIndex_X - destOffset.x;
								}

								if (offset.y < 0)
								{
									destOffset.y = AreaSelectionStartTile.GlobalIndex_Y + destOffset.y;
								}
								else
								{
									destOffset.y = AreaSelectionStartTile.GlobalIndex_Y - destOffset.y;
								}

								// Visuals refresh only when the clamped end actually moves to
								// another tile.
								var newEnd = TerrainGridController.GetTile(destOffset.x, destOffset.y);
								if (AreaSelectionProposedEndTile != newEnd)
								{
									AreaSelectionProposedEndTile = newEnd;
									MarkToRefreshVisuals();
								}
							}
							
						}
					}

					endTile = AreaSelectionProposedEndTile;
				}
				else
				{
					AreaSelectionProposedEndTile = endTile;
				}

				// Bounds are the start-to-end rectangle grown by CircleRange on each side. Start
				// (10,10), end (33,13) and range 2 give x 8..35 and y 8..15; a circle centred at
				// (5,5) with range 3 gives 2..8 on both axes.
				if (endTile != null)
				{
					minTileX = Mathf.Min(AreaSelectionStartTile.GlobalIndex_X, endTile.GlobalIndex_X) - CircleRange;
					maxTileX = Mathf.Max(AreaSelectionStartTile.GlobalIndex_X, endTile.GlobalIndex_X) + CircleRange;
					minTileY = Mathf.Min(AreaSelectionStartTile.GlobalIndex_Y, endTile.GlobalIndex_Y) - CircleRange;
					maxTileY = Mathf.Max(AreaSelectionStartTile.GlobalIndex_Y, endTile.GlobalIndex_Y) + CircleRange;
				}
			}
			List<PCBuildingInstance> collidingBuildingsWithAnyOtherGroupThatHasBeenClickedMultipleTimes = null;
			bool sameGroupClickedTwice = false;
			// Tells the tooltip code whether fresh selection data was computed in this call.
			// Without fresh data, a visible tooltip is not rebuilt.
			bool buildingHaveActiveScavengeInfo = true;
			if (IsDuringEditing() && validTilesSelection)
			{
				// Here we are Pre-Iterate to check collide (Way to know if over clicking)
				if (ForceScavengeHighlightsAndBillboardsRefresh || isFinalPhase || SelectedBuildingsToScavenge == null || SelectedResourcesToScavenge == null)
				{
					// Collects the buildings and resources in the proposed area for the collision
					// check and the tooltip.
					PCDepositGroup.GetSelectedData(AreaSelectionStartTile, AreaSelectionProposedEndTile, CircleRange, TerrainGridController,
												   out SelectedBuildingsToScavenge,
												   out SelectedResourcesToScavenge, false, false);
					buildingHaveActiveScavengeInfo = true;
				}
				else
				{
					buildingHaveActiveScavengeInfo = false;
				}
				if (SelectedBuildingsToScavenge != null)
				{
					// Buildings in the proposed area that already belong to any existing group. A
					// non-empty result sets IsCollideWithAnotherDeposit and tints those buildings
					// with the collide colour.
					collidingBuildingsWithAnyOtherGroupThatHasBeenClickedMultipleTimes = SelectedBuildingsToScavenge.FindAll
					(
						b => DepositGroupManager.Groups.Any(g => g.SelectedBuildings.Contains(b))
					);
					IsCollideWithAnotherDeposit = collidingBuildingsWithAnyOtherGroupThatHasBeenClickedMultipleTimes.Count>0;
				}

				// In circle mode, an existing group whose first tile equals this centre means the
				// same spot is being chosen again. The flag later makes the area unavailable.
				if (CircleRatherRectangle && SelectedBuildingsToScavenge!=null && SelectedBuildingsToScavenge.Count > 0 && DepositGroupManager.Groups.Any(g=>g.SelectedArea.Tile1 == AreaSelectionStartTile))
				{
					sameGroupClickedTwice=true;
				}
			}
			#endregion Prepare to process Area Selection
			#region Select/Process Area: highlight every deposit in the area & Prepare UI Notification

			// isAvailableResource is set only for visible candidates on a high-region-available
			// logistic tile while no group is selected. If it stays false, the area is flagged
			// NotAvaiableToGather.
			bool isAvailableResource = false;
			bool hasSomeUnavailableResource = false;
			var createdWorldViews = WorldViewConstructor.CreatedWorldViews;
			// Walks every created world view and keeps only non-null views of resource-deposit
			// structures whose content is a PCBuildingInstance.
			for (int viewIndex = createdWorldViews.Count - 1; viewIndex >= 0; viewIndex--)
			{
				var view = createdWorldViews[viewIndex];
				if (view == null)continue;

				PCStructureInstance structure = view.Structure;
				if (structure == null)
					continue;

				// check if it's a resource deposit
				if (!structure.GetResourceDepositInstance())
					continue;
				
				PCStructureContent content = structure.GetStructureContent();
				if(content == null)
					continue;
				if (!(content is PCBuildingInstance))
					continue;

				{
					PCStructureInstance centerStructure = null;
					// check structure position, if is part of the selected area then highlight
					// also gather resource data from structures
					PCBuildingInstance depositBuildingInstance = content as PCBuildingInstance;
					// A view counts only if its building produces through groups, its centre tile
					// holds a resource structure whose deposit is unlocked and not empty, and the
					// building is not derelict.
					if
					(
						depositBuildingInstance.Building.Asset.Data.UseGroupForDepositProduction &&
						structure.CenterTile.Content.IsSomeResource()
					)
					{
						if(null != (centerStructure = structure.CenterTile.Content.GetStructure()))
						{
							PCResourceDepositInstance centerDepositInstance = centerStructure.GetResourceDepositInstance();
							if (centerDepositInstance != null &&
								!centerDepositInstance.ResourceDeposit.IsLocked() &&
								!centerStructure.GetResourceDepositInstance().IsEmpty()
								&& !depositBuildingInstance.Building.IsDerelict)
							{
								// Buildings marked HiddenInFog whose structure is fully hidden are
								// left out of highlighting and availability.
								bool hiddenInFow = depositBuildingInstance.Building.Asset.Data.HiddenInFog && structure.Visibility == PCTerrainGridTileVisibilityController.Visibility.Hidden;
								bool isNewCandidateToGroup = false;
								// A candidate must not be in closed terrain and its tile rectangle
								// must pass the range test against the bounds computed above.
								// Candidates get their tiles marked on the grid.
								if
								(
									!content.GetStructureInstance().CenterTile.IsInClosedTerrain() &&
									validTilesSelection && someTileSelected &&
									PCTerrainGridController.AreRectTilesInRectWithAdditionalRange(structure.BottomLeftTile, structure.TopRightTile, minTileX, minTileY, maxTileX, maxTileY, CircleRange)
								)
								{
									isNewCandidateToGroup = true;
									IsSomeDepositInNewArea = true;
									TerrainGridController.MarkAreaTiles(structure.BottomLeftTile, structure.TopRightTile, 0, false, true, false, false, false);
								}

								{
									// Colours are re-applied only on forced-refresh frames in the
									// active view. The view reported as currently highlighted by
									// the selection controller is skipped.
									bool refreshOnlyNecessary = IsActiveView && ForceScavengeHighlightsAndBillboardsRefresh;
									if (refreshOnlyNecessary && TerrainGridSelectionController.CurrentHighlightedTransform != null &&
										TerrainGridSelectionController.CurrentHighlightedViewBase == view)
									{
										refreshOnlyNecessary = false;
									}

									// Apply Material Highlights (more than SelectedDepositGroup = Editincg_phase)
										if (SelectedDepositGroup == null)
									{
										// Visible candidates. The logistic point's region decides
										// availability, and a billboard is added when billboards
										// are enabled on a refresh frame.
										if (!hiddenInFow && isNewCandidateToGroup)
										{
											if(structure.LogisticPoint.Tile.IsHighRegionAvailable())
											{
												isAvailableResource = true;
											}

											if (DepositBillboardsEnabled && ForceScavengeHighlightsAndBillboardsRefresh)
											{
												view.AddManagingBillboard(Color.white, false);
											}

											if (refreshOnlyNecessary)
											{
												Color newColor = DepositGroupAvailableFlagColor;
												if (NotAvaiableRegionSelected)
												{
													newColor = DepositGroupUnavailableFlagColor;
													view.SetMeshColor(TerrainGridManager.DepositsViewUnavailableBuilding.GetColorForShader());
												}
												else if(sameGroupClickedTwice || 
														(collidingBuildingsWithAnyOtherGroupThatHasBeenClickedMultipleTimes!=null&&
					 									collidingBuildingsWithAnyOtherGroupThatHasBeenClickedMultipleTimes.Contains(depositBuildingInstance)))
												{
													// Buildings already owned by another group, or any
													// candidate while the same centre is chosen twice,
													// get the collide colour instead of the plain
													// highlight.
													newColor = DepositGroupCollideFlagColor;
													view.SetMeshColor(TerrainGridManager.DepositsViewAvailableBuildingButCollideWithNewToSet.GetColorForShader());
												}
												else
												{
													newColor = DepositGroupHighlightFlagColor;
													view.SetMeshColor(TerrainGridManager.DepositsViewAvailableAndHighlightedBuilding.GetColorForShader());
												}
												view.UpdateRenderersEmission(true, newColor * BrightnessDependFactorForSlots);
											}
										}
										else if (isNewCandidateToGroup && !hiddenInFow)
										{
											hasSomeUnavailableResource = true;
											if (DepositBillboardsEnabled && ForceScavengeHighlightsAndBillboardsRefresh)
											{
												view.AddManagingBillboard(DepositGroupUnavailableFlagColor, false);
											}

											if (refreshOnlyNecessary)
											{
												view.UpdateRenderersEmission(true, DepositGroupUnavailableFlagColor * BrightnessDependFactorForSlots);
												view.SetMeshColor(TerrainGridManager.DepositsViewUnavailableAndHighlightedBuilding.GetColorForShader());
											}
										}
										else
										{
											// Views that are not visible candidates lose the
											// billboard for their first resource icon and, on
											// refresh frames, return to default emission and mesh
											// colour.
											Sprite sprite = view.GetCachedFirstResourceIconFromResourceDeposit();
											if(DepositBillboardsEnabled &&view.Billboards.HaveActiveBillboard(sprite))
											{
												view.Billboards.RemoveManagingBillboard(sprite);
											}
											if (refreshOnlyNecessary)
											{
												view.UpdateRenderersEmission(false, DepositGroupHighlightStructureColor * BrightnessDependFactorForSlots);
												view.ResetDefaultMeshColor();
											}
										}
									}
								} // Let's apply materials Only If Editing Phase
							}
						}
					}
				}
			  }
			// Let's check if selected group it is between Edited areas
			bool isHoveringBetweenEditedAreas = true;
			// Checked only while editing. Only the first matching problem below is posted, and
			// each case clears isHoveringBetweenEditedAreas or sets the flags that make the area
			// unavailable.
			bool scavengeWithNoWorkers = false;
			string addInfo = "";
			if (IsDuringEditing() && validTilesSelection)
			{
				// A start tile in closed terrain, or a full logistic action limit, blocks the area
				// before any worker lookup. The limit message is also kept as extra tooltip text.
				if (AreaSelectionStartTile.IsInClosedTerrain())
				{
					isHoveringBetweenEditedAreas = false;
					PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_AreaInaccessible_Notification, PCTerrainGridSelectionStatus.StatusType.Error, false);
				}
				else if (!LogisticManager.GetState().CanStartNewLogisticAction)
				{
					isHoveringBetweenEditedAreas = false;
					addInfo= LocalizationStaticKeys.NOTIFICATIONS_ScavengeExploreApproachLimitReached.GetTranslationFromId();
					PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScavengeExploreApproachLimitReached, PCTerrainGridSelectionStatus.StatusType.Error, false);
				}
				else
				{
					// A locked swimming perk blocks workers from a start tile that is off an
					// available region.
					bool isWorkerBlockedWithTechTree = TechTreeManager.GetState().ScavengerSwimmingPerk.IsLocked() && !AreaSelectionStartTile.IsOnAvailableRegion();
					// Two receiver lookups that differ only in their third argument. The 'no
					// workers' message is shown when only the second finds a receiver; otherwise
					// 'outside range' is shown.
					isHoveringBetweenEditedAreas = ScavengeRequestsManager.GetClosestReceiverForLogisticPoint(AreaSelectionStartTile, false, false, ERequestConstrain.and_worker) != null;
					scavengeWithNoWorkers = ScavengeRequestsManager.GetClosestReceiverForLogisticPoint(AreaSelectionStartTile, false, true, ERequestConstrain.and_worker) != null;
					if(isWorkerBlockedWithTechTree)
					{
						PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_BlockedByWater, PCTerrainGridSelectionStatus.StatusType.Error, false);
					}
					else if (!isHoveringBetweenEditedAreas && scavengeWithNoWorkers)
					{
						PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_ScavengeWithNoWorkers, PCTerrainGridSelectionStatus.StatusType.Error, false);
					}
					else if(!isHoveringBetweenEditedAreas)
					{
						PCScreenInfo.RequestMessageWithIdOrAddToCollection(null, LocalizationStaticKeys.NOTIFICATIONS_ScreenInfo_ScavengeOutsideRange, PCTerrainGridSelectionStatus.StatusType.Error, false);
					}

					// The tech-tree block counts as an unavailable resource, so it feeds
					// NotAvaiableRegionSelected below.
					hasSomeUnavailableResource |= isWorkerBlockedWithTechTree;
				}
			}

			// Unavailability takes precedence. NotAvaiableToGather is set only when the area is
			// otherwise fine but no visible, reachable candidate was found.
			if(hasSomeUnavailableResource || sameGroupClickedTwice || !isHoveringBetweenEditedAreas)
			{
				NotAvaiableRegionSelected = true;
			}
			else if (!isAvailableResource)
			{
				NotAvaiableToGather = true;
			}

			// A start tile under fog of war also makes the region unavailable.
			if (validTilesSelection)
			{
				bool hiddenInFow = AreaSelectionStartTile.IsHiddenInFogOfWar;
				NotAvaiableRegionSelected |= hiddenInFow;
				if (!IsSelectionConfirmed)
				{
					// GetAreaTiles refills AreaSelectionTiles for the proposed area. Tile
					// processing, creation and the tooltip below all run only when it returns
					// true.
					bool proposedDifferentEnd =
						TerrainGridController.GetAreaTiles(ref AreaSelectionTiles,
							AreaSelectionStartTile,
							AreaSelectionProposedEndTile,
							CircleRange,
							false, true, false, NotAvaiableRegionSelected, NotAvaiableRegionSelected);
					// A move of the proposed end to a new tile queues one refresh of visuals and
					// billboards.
					if (proposedDifferentEnd)
					{
						if (PreviousEndTile != AreaSelectionProposedEndTile)
						{
							MarkToRefreshVisuals();
							PCBillboardsClusterManager.MarkToRefresh();
							PCUIBillboardsView.MarkToRefreshGroups();
							PreviousEndTile = AreaSelectionProposedEndTile;
						}

					if (AreaSelectionTiles != null)
					{
						// Rectangles must span at least two tiles on both axes. Start (5,5) and
						// end (6,5) has a y span of 0, so it is rejected; circles always pass.
						bool isCircleOrIsNotZeroSizeArea = CircleRatherRectangle ||
							(
								(Mathf.Abs(AreaSelectionStartTile.GlobalIndex_X - AreaSelectionProposedEndTile.GlobalIndex_X) >= 1) &&
								(Mathf.Abs(AreaSelectionStartTile.GlobalIndex_Y - AreaSelectionProposedEndTile.GlobalIndex_Y) >= 1)
							)
						;
						// Applies the candidate loop's deposit rules to the tiles in the list: an
						// unlocked, non-empty resource whose building produces through groups, is
						// not derelict and is visible unless hidden in fog.
						bool foundAnyDepositFacility = AreaSelectionTiles.Exists(t =>
							{
								if (t.Content.IsSomeResource())
								{
									if (null != (strTMP = t.Content.GetStructure()))
									{
										PCResourceDepositInstance centerDepositInstance = strTMP.GetResourceDepositInstance();
										if (centerDepositInstance != null &&
											!centerDepositInstance.ResourceDeposit.IsLocked() &&
											!strTMP.GetResourceDepositInstance().IsEmpty())
										{
											PCBuildingInstance buildingInstance;
											if (null != (buildingInstance = strTMP.GetStructureContent() as PCBuildingInstance)
												&& buildingInstance.Building.Asset.Data.UseGroupForDepositProduction
												&& !(buildingInstance.Building.IsDerelict)
												&& (!buildingInstance.Building.Asset.Data.HiddenInFog || strTMP.Visibility != PCTerrainGridTileVisibilityController.Visibility.Hidden)
											)
											{
												return true;
											}
										}
									}
								}
								return false;
							});

						// Second Click - Let's create group
						// This Part Create new deposit group (Finished Editing) if none selected, and editing is enabled
						if (isFinalPhase)
						{
							// Creation needs no selected group and at least one deposit. If size,
							// shape or availability then fails, nothing happens, because the
							// branches below pair only with this outer test.
							if (SelectedDepositGroup == null && AreaSelectionTiles != null && foundAnyDepositFacility)
							{
								if ((CircleRatherRectangle || AreaSelectionTiles.Count <= Defaults.MassGatheringMaxCountOfSelectedGridCells))
								{
									if (isCircleOrIsNotZeroSizeArea && !NotAvaiableRegionSelected)
									{
										// The end tile is fixed before ConfirmScavenge, which
										// reads both corners and the current CircleRange.
										AreaSelectionEndTile = AreaSelectionProposedEndTile;
										if (AreaSelectionProposedEndTile != null)
										{
											IsSelectionConfirmed = true;
											ConfirmScavenge();
										}
									}
								}
							}
							else if (AreaSelectionStartTile == null || (!CircleRatherRectangle &&
								(Mathf.Abs(AreaSelectionStartTile.GlobalIndex_X - AreaSelectionProposedEndTile.GlobalIndex_X) == 0) &&
								(Mathf.Abs(AreaSelectionStartTile.GlobalIndex_Y - AreaSelectionProposedEndTile.GlobalIndex_Y) == 0)))
							{
								// A rectangle click that starts and ends on one tile acts as a
								// plain selection of that tile and of the structure view on it,
								// instead of creating a group.
								TerrainGridSelectionController.UIController.StructureDetailsView4K?.Setup(AreaSelectionStartTile);
								TerrainGridSelectionController.SelectedTile = AreaSelectionStartTile;
								PCStructureInstance structureInstanceFromT = AreaSelectionProposedEndTile.Content.GetStructure();
								if (structureInstanceFromT != null)
								{
									PCWorldViewStructure depositView = WorldViewConstructor.GetViewForStructure(structureInstanceFromT);
									TerrainGridSelectionController.SetSelectedTransform(depositView.transform);
									TerrainGridSelectionController.TransformReadyToSelect = null;
								}
							}
							else
							{
								// Reached for example when a group is selected or no deposit
								// facility lies in the area.
								CoreEventScavengingStartFailed.Invoke();
							}
						}
						else if(HoldCollectionAreaTimer >= 0.2f)
						{
							// Degenerate or empty areas drop the cached selection data, so the
							// tooltip gets nulls and the next call recomputes them because they
							// are null.
							if ((!isCircleOrIsNotZeroSizeArea || !foundAnyDepositFacility))
							{
								SelectedBuildingsToScavenge = null;
								SelectedResourcesToScavenge = null;
							}

							// The tooltip is rebuilt only with fresh data or when hidden, so a
							// shown tooltip is not set up again on frames without a refresh.
							if (buildingHaveActiveScavengeInfo || !DepositGroupTooltip.IsShown)
							{
								var tooltipDepositGroup = DepositGroupTooltip.Content<PCUITooltipContentDepositGroup>();
								// The action text depends on whether the left button is currently
								// held.
								string actionText = InputManager.IsMouseLeftButton
										? LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_FinishMovingScavengeOrExplorationFlag.GetTranslationFromId()
										: LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_StartMovingScavengeOrExplorationFlag.GetTranslationFromId();
								tooltipDepositGroup.Setup(	isCircleOrIsNotZeroSizeArea, foundAnyDepositFacility, NotAvaiableRegionSelected, 
															sameGroupClickedTwice,
															IsActiveView, hiddenInFow, !isHoveringBetweenEditedAreas && scavengeWithNoWorkers, 
															SelectedBuildingsToScavenge, SelectedResourcesToScavenge,
															AreaSelectionProposedEndTile.DefinitionAsset, actionText,
															addInfo
															);
								DepositGroupTooltip.ShowTooltip();
							}
						}// Second Click
					} // Process Selected Area
					}
				} // IsSelectionConfirmed
				else
				{
					// We Keep Highlighted Area
					if(!isFinalPhase && IsSelectionConfirmed)
					{
						// A confirmed area is not rebuilt here; only billboard refreshes are
						// queued on refresh frames.
						if (ForceScavengeHighlightsAndBillboardsRefresh)
						{
							PCBillboardsClusterManager.MarkToRefresh();
							PCUIBillboardsView.MarkToRefreshGroups();
						}
					}
					else
					{
						if (ForceScavengeHighlightsAndBillboardsRefresh)
						{
							PCBillboardsClusterManager.MarkToRefresh();
							PCUIBillboardsView.MarkToRefreshGroups();
						}
					}
				}
			}
			// Reported regardless of isFinalPhase.
			shouldAnyActiveScavengeOrEditBeVisible = IsSelectionConfirmed || SelectedDepositGroup != null;
			#endregion Select/Process Area
		}
		#region Apply Highlight/Visibility to every group (including visibility)
		// Hover highlights from the previous call are cleared before this call decides whether the
		// hover still applies.
		if (ForceDeactivateDepositGroupHighlights)
		{
			ForceDeactivateDepositGroupHighlights = false;
			DeactivateDepositGroupHighlights();
		}

		// Full pass over all groups while the view is active or some group is selected or
		// highlighted. Otherwise only the hovered building's groups are shown.
		if (IsActiveView || SelectedDepositGroup != null || HighlightedDepositGroup != null)
		{
			// Sort key: 1000 for the selected or highlighted group, -1000 for others, minus the
			// absolute product of the area's x and y spans. Circle groups have equal corner tiles,
			// so their product is 0 and they sort to 1000 or -1000. Ordinary groups therefore come
			// before the selected or highlighted one, and larger rectangles come earlier among
			// them.
			List<IDepositGroup> orderedDeposits = DepositGroupManager.Groups.OrderBy(g=>((SelectedDepositGroup==g  || HighlightedDepositGroup==g ) ? 1000 : -1000 )- Mathf.Abs((g.SelectedArea.Tile1.GlobalIndex_X - g.SelectedArea.Tile2.GlobalIndex_X)*(g.SelectedArea.Tile1.GlobalIndex_Y - g.SelectedArea.Tile2.GlobalIndex_Y))).ToList();
			// Views to re-tint at the end, each with the active resources it supplies. A building
			// shared by several groups gets the union of their lists.
			Dictionary<PCWorldViewStructure, List<PCResource>> depositViewsWithCollidingResources = new Dictionary<PCWorldViewStructure, List<PCResource>>();
			foreach (var depositGroup in orderedDeposits)
			{
				if (depositGroup.SelectedArea == null)
					continue;
				bool isSelectedDeposit = SelectedDepositGroup == depositGroup;
				bool isHighlightedDeposit = HighlightedDepositGroup == depositGroup;
				if (IsActiveView || isSelectedDeposit || isHighlightedDeposit)
				{
					// Tiles are marked for a group only when it is the selected or highlighted
					// one, or when no group is selected.
					bool showDepositArea = isHighlightedDeposit || isSelectedDeposit || SelectedDepositGroup == null;

					bool activeResource = false;
					int hiddenCount = 0;
					foreach (var building in depositGroup.SelectedBuildings)
					{
						// True when the building's tile rectangle overlaps the current proposed
						// selection bounds.
						bool shouldMark = false;
						PCStructureInstance structureInstanceFromT = building.GetStructureInstance();
						if (structureInstanceFromT && validTilesSelection && someTileSelected &&
						    PCTerrainGridController.AreRectTilesInRectWithAdditionalRange(structureInstanceFromT.BottomLeftTile, structureInstanceFromT.TopRightTile,
						                                                                  minTileX, minTileY, maxTileX, maxTileY, CircleRange)
						   )
							shouldMark = true;

						PCWorldViewStructure depositView = null;
						bool hiddenInFow = false;
						if (structureInstanceFromT)
						{
							hiddenInFow = building.Building.Asset.Data.HiddenInFog &&
							              structureInstanceFromT.Visibility == PCTerrainGridTileVisibilityController.Visibility.Hidden;
							if(hiddenInFow)
								hiddenCount++;
							if (showDepositArea)
							{
								TerrainGridController.MarkAreaTiles(structureInstanceFromT.BottomLeftTile, structureInstanceFromT.TopRightTile, 0, shouldMark, true, isHighlightedDeposit && !IsEditingActive, false, false);
							}

							depositView = WorldViewConstructor.GetViewForStructure(structureInstanceFromT);
						}
						if (depositView != null)
						{
							// If hovered then highlight
							bool refreshOnlyNecessaryVisibility = !hiddenInFow && ForceScavengeHighlightsAndBillboardsRefresh;
							if (TerrainGridSelectionController.CurrentHighlightedTransform != null &&
								TerrainGridSelectionController.CurrentHighlightedViewBase == depositView)
							{
								refreshOnlyNecessaryVisibility = false;
							}
							else if(!(isSelectedDeposit||isHighlightedDeposit) && SelectedDepositGroup!=null && SelectedDepositGroup.SelectedBuildings.Contains(building))
							{
								refreshOnlyNecessaryVisibility = false;
							}

							// Collects this group's active resources that the building's deposit
							// holds. activeResource becomes true as soon as any resource of the
							// group is active.
							List<PCResource> depositResources = null;
							foreach (var resourceData in depositGroup.Resources)
							{
								if (resourceData.Active)
								{
									activeResource = true;
									PCResourceDepositInstance depositInstance = structureInstanceFromT.GetResourceDepositInstance();
									if (depositInstance && depositInstance.ResourceDepositsCollection.ContainsResource(resourceData.Resource))
									{
										if(depositResources==null)
										{
											depositResources = new List<PCResource>();
										}
										depositResources.Add(resourceData.Resource);
									}
								}
							}

							bool forceRefreshBillboards = false;
							if (ForceScavengeHighlightsAndBillboardsRefresh)
							{
								if (refreshOnlyNecessaryVisibility || DepositBillboardsEnabled)
								{
									bool isHovered = isHighlightedDeposit || isSelectedDeposit || IsActiveView;
									building.OnCollectionAreaManagingChanged(isHovered, isSelectedDeposit, shouldMark);
									if ((isHovered && isSelectedDeposit) || isHighlightedDeposit)
									{
										forceRefreshBillboards = true;
									}
								}
							}
							
							// In the active view, visible, non-derelict buildings outside the
							// proposed area are also queued, so they get the managed or unmanaged
							// tint.
							if (!forceRefreshBillboards && IsActiveView && refreshOnlyNecessaryVisibility && !shouldMark && !depositView.IsDerelict)
							{
								forceRefreshBillboards = true;
							}
							
							// First insertion stores the list as it is. Later groups add only
							// resources not yet present, and a null list is replaced by a non-null
							// one.
							if (forceRefreshBillboards)
							{
								if (!depositViewsWithCollidingResources.ContainsKey(depositView))
								{
									depositViewsWithCollidingResources.Add(depositView, depositResources);
								}
								else if(depositResources != null)
								{
									var resources = depositViewsWithCollidingResources[depositView];
									if (resources == null)
									{
										depositViewsWithCollidingResources[depositView] = depositResources;
									}
									else
									{
										foreach (var depositResource in depositResources)
										{
											if (!resources.Contains(depositResource))
											{
												resources.Add(depositResource);
											}
										}
									}
								}
							}
						}
					}

					// When every building is hidden in fog (including an empty list), the range
					// uses unavailable colours. When no building contributed a resource, the
					// group's own Active flags decide.
					bool ownerIsNotAvaiable = false;
					if (depositGroup.SelectedBuildings != null && (depositGroup.SelectedBuildings.Count - hiddenCount) <= 0)
					{
						ownerIsNotAvaiable = true;
					}
					else if (!activeResource)
					{
						activeResource = depositGroup.Resources.Any(r=>r.Active);
					}
					else if (depositGroup.SelectedBuildings == null || depositGroup.SelectedBuildings.Count <= 0)
					{
						ownerIsNotAvaiable = true;
					}

					// The range circle is centred on the area's centre tile with the group's own
					// radius. Its colour index comes from three states (owner unavailable, active
					// resource, empty) times selected, highlighted or other.
					var tileCenterPos = depositGroup.SelectedArea.GetCenterTile().CenterPosition;
					TerrainGridVisualisation.AddVisualRange
					(
						tileCenterPos.x ,
						tileCenterPos.z,
						depositGroup.SelectedArea.CircleRange,
						ownerIsNotAvaiable ? 
						(
							isSelectedDeposit ? TerrainGridManager.DepositGroupRangeUnavailableToSet.ColorIndex : 
							(isHighlightedDeposit ? TerrainGridManager.DepositGroupRangeAvailableToSetHighlightedAnother.ColorIndex : TerrainGridManager.DepositGroupRangeUnavailableToSet.ColorIndex)
						) :
						(
							activeResource ? 
							(
								isSelectedDeposit ? TerrainGridManager.DepositGroupRangeAvailableSelected.ColorIndex : 
								(isHighlightedDeposit ? TerrainGridManager.DepositGroupRangeAvailableHighlighted.ColorIndex : TerrainGridManager.DepositGroupRangeInView.ColorIndex)
							) :
							(
								isSelectedDeposit ? TerrainGridManager.DepositGroupRangeUnavailableBecauseOfEmptyDepositSelected.ColorIndex : 
								(isHighlightedDeposit ? TerrainGridManager.DepositGroupRangeUnavailableBecauseOfEmptyDepositHighlighted.ColorIndex : TerrainGridManager.DepositGroupRangeUnavailableBecauseOfEmptyArea.ColorIndex)
							)
								
						)
					);
				}
			}
			// Views with matching active resources get the highlight emission limited to those
			// resources. Views without any get the unmanaged tint and collide mesh colour.
			float hoveredBrightness = PCDayPhaseSettingsManager.Instance.GetHoverBrightness();
			foreach (var kvp in depositViewsWithCollidingResources)
			{
				if (kvp.Value != null && kvp.Value.Count > 0)
				{
					kvp.Key.UpdateRenderersEmission(true, DepositGroupHighlightStructureColor, DepositGroupHighlightUnmanagedStructureColor, hoveredBrightness, false, kvp.Value);
					kvp.Key.SetMeshColor(TerrainGridManager.DepositsViewAvailableAndHighlightedBuilding.GetColorForShader());
				} // Enabling	
				else
				{
					kvp.Key.UpdateRenderersEmission(true, DepositGroupHighlightUnmanagedStructureColor, hoveredBrightness);
					kvp.Key.SetMeshColor(TerrainGridManager.DepositsViewAvailableBuildingButCollideWithNewToSet.GetColorForShader());
				}
			}
		}
		else
		{
			// Less operations just highlight hovered object
			PCWorldViewStructure hovered = null;
			// Hover-only path: the hovered structure view is used, or the selected one if nothing
			// is hovered.
			if (TerrainGridSelectionController.CurrentHighlightedViewBase is PCWorldViewStructure depositViewHovered)
			{
				hovered = depositViewHovered;
			}
			else 
			{
				if(TerrainGridSelectionController.SelectedViewBase is PCWorldViewStructure depositViewSelected)
				{
					hovered = depositViewSelected;
				}
			}
			if(hovered && hovered.ExistStructureInstance && hovered.Structure.TryGetContent(out PCStructureContent content))
			{
				PCBuildingInstance bInstance = content as PCBuildingInstance;
				if (bInstance != null)
				{
					// Every group that contains the building shows its range and is highlighted.
					// The clear request makes the next call remove these highlights before
					// re-applying them.
					foreach (var group in DepositGroupManager.Groups)
					{
						if(group.SelectedBuildings.Contains(bInstance))
						{
							var tileCenterPos = group.SelectedArea.GetCenterTile().CenterPosition;
							TerrainGridVisualisation.AddVisualRange
							(
								tileCenterPos.x ,
								tileCenterPos.z,
								group.SelectedArea.CircleRange,
								TerrainGridManager.DepositGroupRangeInView.ColorIndex
							);
							(group as PCDepositGroup).SetHighlighted(true);
							MarkToClearDepositGroupHighlights();
						}
					}
				}
			}
		}
		#endregion Apply Highlight to every group
		#region Redundant Removal for Special cases 1

		// We don't allow to create empty group or
		// that becomes empty because of some changes in the world 
		if (SelectedDepositGroup != null)
		{
			// A selected group left with no buildings, for example after world changes, is
			// deselected.
			if(SelectedDepositGroup.SelectedBuildings == null || SelectedDepositGroup.SelectedBuildings.Count <= 0)
			{
				DeselectDepositGroup(SelectedDepositGroup);
			}
		}
		#endregion Redundant Removal for Special cases
		#region Highlighted Group display UI

		// Outside editing and the final phase, the highlighted group's own tooltip replaces the
		// area tooltip.
		if (HighlightedDepositGroup != null && !isFinalPhase)
		{
			if(!IsDuringEditing())
			{
				DepositGroupTooltip.Content<PCUITooltipContentDepositGroup>().Setup(HighlightedDepositGroup, true);
				DepositGroupTooltip.ShowTooltip();
			}
		}
		#endregion
		#region Clean Up

		// Marks made earlier in this call have been applied; marks made later wait for the next
		// call.
		ForceScavengeHighlightsAndBillboardsRefresh = false;
		// Rectangle mode drops corner flags that did not lead to a group. Circle mode keeps its
		// centre because the next call snaps it to the cursor again.
		if(isFinalPhase && !shouldAnyActiveScavengeOrEditBeVisible)
		{
			if(!CircleRatherRectangle)
			{
				CancelAreaSelection(); // for corner flags
			}
		}

		#endregion Clean Up
		// Do it after all others, because it will change tiles Materials Highlights and that must happend after or they will be overwritten
		if (TerrainGridSelectionController.IsDuringBuilding() &&
			TerrainGridSelectionController.IsSomethingChosenToBuild())
		{
			// Runs after all other highlighting so its tile and material changes are not
			// overwritten.
			const float brightnessDeltaWhenPositioning = 1.0f;
			ChangeAvailableSlotsHighlightForChosenDeposit(true, DepositGroupHighlightAvailableStructureColor, brightnessDeltaWhenPositioning, haveMaterials: true);
		}

		return shouldAnyActiveScavengeOrEditBeVisible;
	}
	
	#endregion AreaSelection  Scavenging
	#region Input Events

	/// <summary>
	/// Order matters: building placement and other selections end first, old tints are cleared, and
	/// the view is activated before EnableEditing, which requires IsActiveView.
	/// </summary>
	public void StartScavenge(bool enableEditing = false)
	{
		TerrainGridSelectionController.CancelBuilding(true);
		TerrainGridSelectionController.DeselectOtherObjects(this);
		UnhighlightAllScavengeAreas();
		IsActiveView = true;
		if(enableEditing)
		{
			EnableEditing();
		}
		CancelAreaSelection();
		OnAreaScavengeChangedEvent?.Invoke(IsActiveView);
	}

	/// <summary>
	/// Editing means the active view plus either explicit editing or a pending move.
	/// </summary>
	public bool IsDuringEditing()
	{
		return IsActiveView && (IsEditingActive || DepositGroupToMove != null);
	}
	
	/// <summary>
	/// Outside the active view it only logs an error and changes nothing.
	/// </summary>
	public void EnableEditing()
	{
		if(IsActiveView)
		{
			TerrainGridSelectionController.DeselectOtherObjects(this);
			IsEditingActive = true;
			if (ManipulateDpositGroupSizeEnabled)
			{
				// Zoom lock stays set until DisableEditing.
				TerrainGridSelectionController.Get_Main_RTS_Camera.ControlLockZoom = true;
			}
		}
		else
		{
			Debug.LogError("EnableEditing - We shouldn't be here!");
		}
	}

	/// <summary>
	/// The area is cancelled only if editing was on, but the zoom lock is released whenever size
	/// manipulation is enabled.
	/// </summary>
	public void DisableEditing()
	{
		if(IsEditingActive)
		{
			IsEditingActive = false;
			CancelAreaSelection();
		}
		if (ManipulateDpositGroupSizeEnabled)
		{
			TerrainGridSelectionController.Get_Main_RTS_Camera.ControlLockZoom = false;
		}
	}

	/// <summary>
	/// The view is hidden before the selection changes, so HideViewEvent handlers see the old
	/// selection.
	/// </summary>
	public void SelectDepositGroup(IDepositGroup group)
	{
		if(group != null)
		{
			HideViewEvent?.Invoke();
			ChangeSelectedDepositGroup(group);
		}
	}

	/// <summary>
	/// Starts a move: the group's radius is reused, and it is deselected and unhighlighted but not
	/// disposed. With ReadyToConfirmScavenge set, the next release runs the final phase to place
	/// the replacement.
	/// </summary>
	public void MoveDepositGroup(PCDepositGroup group)
	{
		if(group != null)
		{
			CircleRange = group.SelectedArea.CircleRange;
			
			DepositGroupToMove = group;
			DepositGroupToMoveInActiveView = IsActiveView;
			DeselectDepositGroup(group);
			UnhighlightDepositGroup(group);
			OnDepositGroupMovedEvent?.Invoke();
			ReadyToConfirmScavenge = true;
			MarkToRefreshVisuals();
		}
	}

	/// <summary>
	/// range is a table index clamped to its bounds. With three entries, 7 becomes index 2. The
	/// group is reinitialised with the same corner tiles only when the radius changes, and never
	/// during a move.
	/// </summary>
	public void ResizeDepositGroup(PCDepositGroup group, int range)
	{
		if(!ManipulateDpositGroupSizeEnabled)
			return;

		if(group != null && !DepositGroupToMove)
		{
			var circleRange = Defaults.Data.ScavengeRange[Mathf.Clamp(range, MinCircleItrRange, MaxCircleItrRange)];
			if(circleRange != group.SelectedArea.CircleRange)
			{
				group.ReInitialize(group.SelectedArea.Tile1, group.SelectedArea.Tile2, circleRange);
				MarkToRefreshVisuals();
				TerrainGridSelectionController.MarkToClearInteractionPixelsForAllSections();
			}
		}
	}

	/// <summary>
	/// The previous group is unhighlighted first so its tooltip and building callbacks are reset.
	/// The tooltip is shown only outside the active view.
	/// </summary>
	public void HighlightDepositGroup(IDepositGroup group)
	{
		if(HighlightedDepositGroup != group)
		{
			if(HighlightedDepositGroup != null)
			{
				UnhighlightDepositGroup(HighlightedDepositGroup);
			}
			_HighlightedDepositGroup = group;
			if(HighlightedDepositGroup != null)
			{
				if(!IsActiveView)
				{
					DepositGroupTooltip.ShowTooltip();
				}

				foreach (var building in HighlightedDepositGroup.SelectedBuildings)
				{
					var structureInstanceFromT = building.GetStructureInstance();
					PCWorldViewStructure depositView = WorldViewConstructor.GetViewForStructure(structureInstanceFromT);
					depositView.MarkToRefreshBillboards();
				}
			}
			MarkToRefreshVisuals();
			PCUIBillboardsView.MarkToRefreshGroups();
		}
	}

	public void UnhighlightDepositGroup(IDepositGroup group)
	{
		if(HighlightedDepositGroup == group)
		{
			// Buildings are told only outside the active view and when the group is not the
			// selected one. Buildings shared with the selected group keep their highlight.
			if(HighlightedDepositGroup != null && HighlightedDepositGroup!=SelectedDepositGroup && !IsActiveView)
			{
				foreach (var building in HighlightedDepositGroup.SelectedBuildings)
				{
					if (!IsActiveView && SelectedDepositGroup != null && SelectedDepositGroup.SelectedBuildings.Contains(building))
					{
						// Dont change building highlights
					}
					else
					{
						building.OnDepositGroupHighlightChanged(false);
					}
				}
			}
			// The tooltip is hidden only if it currently shows this group, so another group's
			// tooltip is not closed.
			if(HighlightedDepositGroup != null && HighlightedDepositGroup == DepositGroupTooltip.Content<PCUITooltipContentDepositGroup>().DepositGroup)
			{
				DepositGroupTooltip.HideTooltip();
			}
			_HighlightedDepositGroup = null;
			MarkToRefreshVisuals();
			PCUIBillboardsView.MarkToRefreshGroups();
		}
	} 
	
	//CreationVersion
	public PCDepositGroup CreateNewDepositGroup(PCTerrainGridTile tile1, PCTerrainGridTile tile2, int circleRange, bool isSelectable=true, bool isDerelictsAllowed= false)
	{
		// Initialize can return an object other than the new group. Only when it returns the new
		// group are telemetry sent and events bound; the returned object is handed back either
		// way.
		MarkToRefreshVisuals();
		var newGroup = GenericFactory.Create<PCDepositGroup>();
		var initializedGroup = newGroup.Initialize(tile1, tile2, circleRange, isSelectable, isDerelictsAllowed);

		if (newGroup == initializedGroup)
		{
			newGroup.CallScavengeEventInTelemetry();
			
			RebindEventsToDepositGroup(newGroup);
		}

		return initializedGroup;
	}

	private void RebindEventsToDepositGroup(IDepositGroup depositGroup)
	{
		// Remove then add leaves exactly one subscription per handler, even when a group is bound
		// both on load and on creation.
		depositGroup.EventGroupDisposed -= DepositGroupDisposed;
		depositGroup.EventGroupDisposed += DepositGroupDisposed;
        depositGroup.EventBuildingRemoved -= DepositGroupBuildingRemoved;
        depositGroup.EventBuildingRemoved += DepositGroupBuildingRemoved;
    }

	/// <summary>
	/// Creates a group only in the active view while editing, with a start tile and a confirmed
	/// selection. Billboards are queued for refresh in every case.
	/// </summary>
	public void ConfirmScavenge()
	{
		MarkToRefreshVisuals();
		if (IsActiveView && IsDuringEditing() && AreaSelectionStartTile != null && IsSelectionConfirmed)
		{
			bool activeDepositView = false;
			if (DepositGroupToMove != null)
			{
				if(DepositGroupToMoveInActiveView)
				{
					activeDepositView = false;
				}
                // The moved group is disposed before its replacement is created from the current
                // corners and CircleRange.
                DepositGroupToMove.Dispose();
                DepositGroupToMove = null;
				DepositGroupToMoveInActiveView = false;
			}

			
			// CancelAreaSelection clears the corners and IsSelectionConfirmed, so the next area
			// starts fresh.
			PCDepositGroup newDepositGroup = CreateNewDepositGroup(AreaSelectionStartTile, AreaSelectionEndTile, CircleRange);
			CancelAreaSelection();
			if(activeDepositView)
			{
				SelectDepositGroup(newDepositGroup);
			}

			CoreEventScavengingStarted.Invoke();
		}
		
		PCBillboardsClusterManager.MarkToRefresh();
		PCUIBillboardsView.MarkToRefreshGroups();
	}

	/// <summary>
	/// Disposes the highlighted group, not the selected one.
	/// </summary>
	private void OnCancelFlagButtonDown()
	{
		if(HighlightedDepositGroup != null)
		{
            HighlightedDepositGroup.Dispose();
		}
	}

	/// <summary>
	/// The area is cancelled first, which also deselects. A pending move is dropped without
	/// disposing, so the moved group keeps its old place.
	/// </summary>
	public void CancelScavenge()
	{
		CancelAreaSelection();

		if (IsActiveView)
		{
			IsActiveView = false;
			DepositGroupToMove = null;
			DepositGroupToMoveInActiveView = false;
			ReadyToConfirmScavenge = false;
		}
		// Called even when the view was not active, so the zoom lock is released in both cases.
		DisableEditing();

		UnhighlightAllScavengeAreas();
		OnAreaScavengeChangedEvent?.Invoke(IsActiveView);

		PCBillboardsClusterManager.MarkToRefresh();
		PCUIBillboardsView.MarkToRefreshGroups();
	}

	public void CancelAreaSelection()
	{
		// The interaction pixels are cleared only if an area had been started.
		if (AreaSelectionStartTile != null)
		{
			TerrainGridSelectionController.MarkToClearInteractionPixelsForAllSections();
		}
		AreaSelectionTiles = null;
		AreaSelectionStartTile = null;
		AreaSelectionEndTile = null;
		IsSelectionConfirmed = false;
		// Cancelling an area always deselects the group, so every path that cancels, such as a new
		// press or an invalid cursor in circle mode, also ends the selection.
		ChangeSelectedDepositGroup(null);

		PCBillboardsClusterManager.MarkToRefresh();
		PCUIBillboardsView.MarkToRefreshGroups();
		MarkToRefreshVisuals();

		DepositGroupTooltip.HideTooltip();
	}

	/// <summary>
	/// Deselect and select events fire only on an actual change, while the scavenge view is updated
	/// on every call.
	/// </summary>
	public void ChangeSelectedDepositGroup(IDepositGroup group)
	{
		ChangingSelectedDepositGroup = SelectedDepositGroup != null || group!=null;
		if (SelectedDepositGroup != group)
		{
			// We are changing the deposit group, nullify old highlights
			if (SelectedDepositGroup != null)
			{
				// The old group's disposal no longer raises the deselected event once it is not
				// selected, and its buildings are told they are no longer managed.
				SelectedDepositGroup.EventDepositDisposed -= DepositGroupDeselectedEvent;
				DepositGroupDeselectedEvent?.Invoke(SelectedDepositGroup);
				ChangingSelectedDepositGroup = true;
				foreach (var building in SelectedDepositGroup.SelectedBuildings)
				{
					building.OnCollectionAreaManagingChanged(false, false, false);
				}
			}
			_SelectedDepositGroup = group;
			// We are changing the deposit group, highlight new deposit group
			if (SelectedDepositGroup != null)
			{
				ChangingSelectedDepositGroup = true;
				TerrainGridSelectionController.DeselectOtherObjects(this);
				DepositGroupSelectedEvent?.Invoke(SelectedDepositGroup);
				// This adds the event's current delegate list, so handlers subscribed to
				// DepositGroupDeselectedEvent later are not included. Remove-then-add avoids a
				// duplicate when the same group is selected again.
				SelectedDepositGroup.EventDepositDisposed -= DepositGroupDeselectedEvent;
				SelectedDepositGroup.EventDepositDisposed += DepositGroupDeselectedEvent;

				foreach(var building in SelectedDepositGroup.SelectedBuildings)
				{
					var structureInstanceFromT = building.GetStructureInstance();
					PCWorldViewStructure depositView = WorldViewConstructor.GetViewForStructure(structureInstanceFromT);
					depositView.MarkToRefreshBillboards();
				}
			}
			TerrainGridSelectionController.MarkToClearInteractionPixelsForAllSections();
			
			MarkToRefreshVisuals();
			PCUIBillboardsView.MarkToRefreshGroups();
		}

		// With no group selected the scavenge view is hidden if shown; otherwise its view model is
		// set to the group and shown.
		if (TerrainGridSelectionController.UIController)
		{
			if (SelectedDepositGroup == null && TerrainGridSelectionController.UIController.ScavengeView.IsShown)
			{
				TerrainGridSelectionController.UIController.ScavengeView.Hide();
			}
			else if (SelectedDepositGroup != null)
			{
				TerrainGridSelectionController.UIController.ScavengeViewModel.Set(SelectedDepositGroup);
				TerrainGridSelectionController.UIController.ScavengeView.Show();
			}
		}
	}

	/// <summary>
	/// Bound by RebindEventsToDepositGroup. A null group is ignored, and disposal of the selected
	/// group deselects it.
	/// </summary>
	public void DepositGroupDisposed(IDepositGroup group)
	{
		if(group == null)
			return;

		DeselectDepositGroup(group);
		MarkToRefreshVisuals();
	}

	/// <summary>
	/// Only the selected group is deselected; other groups are ignored.
	/// </summary>
	public void DeselectDepositGroup(IDepositGroup group)
	{
		if(SelectedDepositGroup != null && SelectedDepositGroup == group)
		{
			ChangeSelectedDepositGroup(null);
		}
	}

	/// <summary>
	/// The removed building stops showing as managed, and gathering workforce is turned off only if
	/// no other active group still uses it.
	/// </summary>
	public void DepositGroupBuildingRemoved(IDepositGroup group, PCBuildingInstance building)
	{
        if (building != null)
        {
            building.OnCollectionAreaManagingChanged(false, false, false);
            if (!building.IsInSomeActiveDepositGroup())
            {
                building.OnResourceGatheringWorkforceChanged(false);
            }
            MarkToRefreshVisuals();
        }
	}

	/// <summary>
	/// CancelAreaSelection runs after disposal, clearing the area and the selection.
	/// </summary>
	public void RemoveSelectedDepositGroup()
	{
		if(SelectedDepositGroup != null)
		{
            SelectedDepositGroup.Dispose();
		}
		CancelAreaSelection();
	}

	/// <summary>
	/// Highlights existing deposit buildings that the chosen deposit archetype could be built on.
	/// Nothing happens unless the chosen archetype is a deposit that requires a resource deposit.
	/// </summary>
	public void ChangeAvailableSlotsHighlightForChosenDeposit(bool active, Color availableColor, float delta, bool haveMaterials)
	{
		var archetypeToBuild = TerrainGridSelectionController.GetChosenArchetypeToBuild();
		if (archetypeToBuild == null || archetypeToBuild.GetStructureType() != EStructureType.Deposit || !(archetypeToBuild as PCBuilding).RequireResourceDeposit)
			return;

		PCBuilding newlyBuldingDeposit = archetypeToBuild as PCBuilding;

		var createdWorldViews = WorldViewConstructor.CreatedWorldViews;
		// Skips views with no structure or no deposit building, and those that cannot be adapted
		// or upgraded to the new building or where placement fails. The placement check uses the
		// structure's own rotation.
		for (int viewIndex = createdWorldViews.Count - 1; viewIndex >= 0; viewIndex--)
		{
			var view = createdWorldViews[viewIndex];
			PCStructureInstance structure = view.Structure;
			if (structure.SafeIsUnityNull())
				continue;

			// check if it's a resource deposit
			if (!structure.IsResourceDepositBuilding())
				continue;

			// check availabilty
			if (!structure.CanAdaptOrUpgradeStructure(newlyBuldingDeposit))
				continue;
			if (!TerrainGridSelectionController.CanBuildChoosedObjectAtPositionIgnoringRotation(view.CenterPosition,
				structure.ShouldSwapSlotSizeBecauseOfRotation(), structure.RotationIndex, haveMaterials))
				continue;

			// availableColor is scaled by delta. With active set, the mesh colour shows whether
			// materials are present; without it, the default colour is restored.
			view.UpdateRenderersEmission(active, availableColor * delta);
			if(active)
			{
				if(haveMaterials)
				{
					view.SetMeshColor(TerrainGridManager.DepositsViewAvailableAndHighlightedBuilding.GetColorForShader());
				}
				else
				{
					view.SetMeshColor(TerrainGridManager.DepositsViewAvailableBuildingButCollideWithNewToSet.GetColorForShader());
				}
			}
			else
			{
				view.ResetDefaultMeshColor();
			}
			TerrainGridController.UpdateInteractionTextureByStructure(structure, active, haveMaterials);
		}
	}

	/// <summary>
	/// Resets every deposit view's emission and mesh colour, and its billboard when billboards are
	/// enabled. Then every group's buildings are told they are no longer managed.
	/// </summary>
	private void UnhighlightAllScavengeAreas()
	{
		var createdWorldViews = WorldViewConstructor.CreatedWorldViews;
		for (int viewIndex = createdWorldViews.Count - 1; viewIndex >= 0; viewIndex--)
		{
			var view = createdWorldViews[viewIndex];
			if (view == null)
			{
			}
			else
			{
				PCStructureInstance structure = view.Structure;
				if (structure == null)
				{
				}
				else if (!structure.GetResourceDepositInstance())
				{
					// check if it's a resource deposit
				}
				else
				{
					if (DepositBillboardsEnabled && view.HaveBillboards)
					{
						view.Billboards.RemoveManagingBillboard(view.GetCachedFirstResourceIconFromResourceDeposit());
					}

					view.UpdateRenderersEmission(false, Color.black);
					view.ResetDefaultMeshColor();
				}
			}
		}
		
		// Groups without an area are skipped, matching the group pass in ScavengePhaseUpdate.
		foreach (var depositGroup in DepositGroupManager.Groups)
		{
			if (depositGroup.SelectedArea == null)
				continue;
			foreach (var building in depositGroup.SelectedBuildings)
			{
				building.OnCollectionAreaManagingChanged(false, false, false);
			}
		}
	}
	#endregion Input Events
}
}
