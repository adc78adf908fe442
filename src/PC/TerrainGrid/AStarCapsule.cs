/*
 * Moves a unit along a precomputed grid path by turning the logistic progress that a
 * position-change command reports into per-frame positions, rotations and visuals. Initialize
 * wires up the command, reads its path tiles and cost table, and subscribes to progress events.
 * Each progress event resets a tick timer, so UpdatePosition can interpolate from the distance
 * currently shown to the newly reported one. UpdatePosition maps that distance onto half-tile
 * segments through the cost table and hands the point to SetPosition. SetPosition adds a random
 * per-capsule offset plus sideways spacing from nearby capsules and collision layers, then picks a
 * terrain-dependent visualization or vehicle. A static set of capsules that opt into spacing lets
 * each instance read the others' unoffset positions.
 */
using System.Collections.Generic;
using PC.Logistics;
using PC.Positions;
using PC.UI;
using PC.WorldView;
using UnityEngine;
using VM;

namespace PC.TerrainGrid
{
  public class AStarCapsule : PCBaseCapsule
  {
    /// <summary>
    /// Radius, in tiles, of the random offset chosen in UpdateOffset; a value near zero gives no
    /// offset.
    /// </summary>
    [UnityEngine.SerializeField] private float OffsetRangePerTile = 0.4f;
    /// <summary>
    /// Broader radius used when IncreaseOffset is set; TargetOffsetFull scales the base offset by
    /// this divided by OffsetRangePerTile, which is 3.5 with the defaults.
    /// </summary>
    [UnityEngine.SerializeField] private float OffsetBroadRangePerTile = 1.4f;

    /// <summary>
    /// When set, the capsule joins AStarCapsulesWithShouldOffsetToNeighborCapsule in Initialize and
    /// steps sideways from close capsules of the same runtime type in SetPosition.
    /// </summary>
    [UnityEngine.SerializeField] public bool ShouldOffsetToNeighborCapsule;
    /// <summary>
    /// A non-zero mask turns on the side raycasts in SetPosition that push the capsule away from
    /// colliders on these layers.
    /// </summary>
    [UnityEngine.SerializeField] public LayerMask ShouldOffsetToNeighborCollisionLayers = 0;

    public readonly AStartCapsuleClimbing ClimbingController = new AStartCapsuleClimbing();

    /// <summary>
    /// Registry of initialized capsules; an entry is added at the end of Initialize and removed in
    /// OnDestroy.
    /// </summary>
    public static HashSet<AStarCapsule> AStarCapsules = new HashSet<AStarCapsule>();

    /// <summary>
    /// Set read by SetPosition when spacing capsules; membership follows
    /// ShouldOffsetToNeighborCapsule as it stands at Initialize and at OnDestroy.
    /// </summary>
    public static HashSet<AStarCapsule> AStarCapsulesWithShouldOffsetToNeighborCapsule =
      new HashSet<AStarCapsule>();

    /// <summary>
    /// Shared one-element buffer for RaycastNonAlloc; only the returned hit count is used, so one
    /// slot suffices.
    /// </summary>
    private static RaycastHit[] OffsetToNeighborCollisionHitResult = new RaycastHit[1];

    /// <summary>
    /// UpdatePosition searches this as an ascending cumulative table with two entries per tile
    /// step: an even index is the first half of a step and an odd index the second half.
    /// </summary>
    private List<float> PathCosts;

    /// <summary>
    /// Cost width of the half-step currently being crossed; UpdateRotation also uses it to scale
    /// AnimationSpeed.
    /// </summary>
    private float CurrentCostDiff;

    protected bool IncreaseOffset = false;

    [UnityEngine.HideInInspector]
    public UnityEngine.Vector3 TargetVisualPosition;

    /// <summary>
    /// Derived from renderer bounds in CalculateCapsuleHeight; width and length set the spacing
    /// distances and the raycast reach in SetPosition.
    /// </summary>
    public float CapsuleHeight { get; private set; } = 1.0f;
    public float CapsuleWidth { get; private set; } = 1.0f;
    public float CapsuleLength { get; private set; } = 1.0f;

    /// <summary>
    /// Both are -1 until the first UpdatePosition; after that, NextPathTileIndex is set to
    /// CurrentPathTileIndex + 1 on every call.
    /// </summary>
    public int CurrentPathTileIndex { get; private set; } = -1;
    public int NextPathTileIndex { get; private set; } = -1;

    public List<PCTerrainGridTile> PathGridTiles { get; private set; }

    /// <summary>
    /// Random horizontal offset picked in Initialize by UpdateOffset, which shifts this capsule off
    /// the path centerline.
    /// </summary>
    protected UnityEngine.Vector3 TargetOffsetBase = UnityEngine.Vector3.zero;

    protected UnityEngine.Vector3 TargetOffsetFull =>
      TargetOffsetBase * (IncreaseOffset ? OffsetBroadRangePerTile / OffsetRangePerTile : 1f);

    /// <summary>
    /// Offset actually added in SetPosition; it eases toward its target each call and toward zero
    /// while climbing.
    /// </summary>
    protected UnityEngine.Vector3 CurrentOffset = UnityEngine.Vector3.zero;
    /// <summary>
    /// Smoothed sideways push from neighboring capsules and collision layers.
    /// </summary>
    protected UnityEngine.Vector3 AdditionalOffsetByNeighbor = UnityEngine.Vector3.zero;

    protected PC.WorldView.PCBillboards Billboards;

    /// <summary>
    /// Visualization RefreshVisualization picked for the current travel tile; SwapVisualization
    /// makes it the shown one.
    /// </summary>
    private GameObject PreferredVisualization;

    /// <summary>
    /// Per-terrain-type visual objects; InitializeVisuals hides all of them, and a tile type
    /// missing here falls back to DefaultVisualization.
    /// </summary>
    [UnityEngine.SerializeField]
    private SerializableDictionary<PCDataTilesTuple.EType, GameObject> TerrainVisualizations;

    [UnityEngine.SerializeField] protected PCAbstractPositionChangeCommand Command;
    [UnityEngine.SerializeField] protected PCLogisticRequestExecutor Executor;

    /// <summary>
    /// When true, UpdateRotation leaves AnimationSpeed untouched; Initialize clears it.
    /// </summary>
    protected bool LockAnimationSpeed;

    /// <summary>
    /// Previous and Next hold the centers of the current and next path tiles, Current is the
    /// interpolated point between them, and PrevToNextVector gives the travel direction used for
    /// rotation and sideways offsets.
    /// </summary>
    public UnityEngine.Vector3 PreviousPathTileCenterPosition { get; private set; }
    public UnityEngine.Vector3 CurrentPathTileCenterPosition { get; private set; }
    public UnityEngine.Vector3 NextPathTileCenterPosition { get; private set; }
    public UnityEngine.Vector3 PrevToNextVector { get; private set; }

    public float PathCostWalkFastThreshold = 4.0f;
    public float PathCostRunThreshold = 4.0f;

    /// <summary>
    /// Point passed to SetPosition before CurrentOffset is added; other capsules measure their
    /// spacing against this value.
    /// </summary>
    public UnityEngine.Vector3 PositionWithoutOffset { get; private set; }

    /// <summary>
    /// NextVisualTravelTile is the last tile the command reported entering; CurrentVisualTravelTile
    /// is the one whose visualization RefreshVisualization last applied.
    /// </summary>
    public PCTerrainGridTile NextVisualTravelTile { get; private set; }
    public PCTerrainGridTile CurrentVisualTravelTile { get; private set; }

    /// <summary>
    /// Runs before the first scene loads and replaces AStarCapsules with an empty set, so entries
    /// from an earlier play session in the same domain are dropped.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStaticFieldsOnGameStart()
    {
      AStarCapsules = new HashSet<AStarCapsule>();
    }

    /// <summary>
    /// EventSelected fires when the capsule becomes selected or highlighted, and EventDeselected
    /// fires otherwise or on teardown; Initialize links both to the billboards and the path lines.
    /// </summary>
    public event System.Action<AStarCapsule> EventSelected;
    public event System.Action<AStarCapsule> EventDeselected;
    /// <summary>
    /// Raised at the end of every SetPosition call.
    /// </summary>
    public event System.Action EventPositionChanged;

    public PCAbstractPositionChangeCommand GetCommand()
    {
      return Command;
    }

    public PCLogisticRequestExecutor GetExecutor()
    {
      return Executor;
    }

    /// <summary>
    /// Order matters: BaseInitialize runs first, Command is set before OnNewCommandAssigned and
    /// before the path tables are read, and the visuals are initialized before
    /// CalculateCapsuleHeight reads renderer bounds.
    /// </summary>
    public virtual void Initialize(CapsuleSpawner capsuleSpawner, PCAbstractPositionChangeCommand command)
    {
      BaseInitialize(capsuleSpawner);
      LockAnimationSpeed = false;
      Command = command;

      OnNewCommandAssigned();

      Billboards = new PCBillboards();
      Billboards.Initialize(WorldViewController, transform, BillboardDefaults.LogisticRequestExecutorScale,
        BillboardDefaults.LogisticRequestExecutorContentScale);

      ClimbingController.Initialize(this);

      // Both lists are read from the command's path only here; UpdatePosition indexes
      // PathGridTiles with values derived from PathCosts.
      PathCosts = Command.LogisticPath.GetPathCosts();
      PathGridTiles = Command.LogisticPath.GetPathGridTiles();
      CurrentPathTileIndex = -1;
      NextPathTileIndex = -1;
      PreviousTraveledPosition = 0;
      CurrentTraveledPosition = 0;
      VisualTraveledPosition = 0;
      // Amount of tick time UpdatePosition spends interpolating between two progress reports.
      LogisticTick = TerrainGridController.Defaults.BaseTickFrequency *
                     TerrainGridController.Defaults.BaseTicksPerLogisticTick;
      TickTimer = 0;

      DeltaBetweenTiles = 0.0f;
      InitializeVisuals();
      CalculateCapsuleHeight();
      // Seeds NextVisualTravelTile with the command's last entered tile, so the first SetPosition
      // can pick a visualization.
      OnEnteredNewTile(Command.PositionManager.LastEnteredTile);
      UpdateOffset();
      PreviousPathTileCenterPosition = NextPathTileCenterPosition = transform.position;
      // Setting the visual distance first means OnCommandUpdated copies it into
      // PreviousTraveledPosition, so the first interpolation starts at the command's current
      // progress rather than at zero.
      VisualTraveledPosition = Command.GetTraveledLogisticDistance();
      OnCommandUpdated(Command.GetTraveledLogisticDistance(), Command.GetLogisticDistance());
      SetPosition(transform.position);
      WasFirstRotation = false;
      AStarCapsules.Add(this);

      // Joining the spacing set after SetPosition means other capsules already see a valid
      // PositionWithoutOffset and valid sizes.
      if (ShouldOffsetToNeighborCapsule)
      {
        AStarCapsulesWithShouldOffsetToNeighborCapsule.Add(this);
      }

      BindEvents();
      // Selection events drive the billboard selection state and path line highlighting;
      // MarkToRefreshAllPaths then requests a refresh of the path lines.
      EventSelected += (AStarCapsule capsule) => { Billboards.OnSelectionChanged(true); };
      EventSelected += PathLinesController.OnMoveableObjectSelected;
      EventDeselected += PathLinesController.OnMoveableObjectDeselected;
      EventDeselected += (AStarCapsule capsule) => { Billboards.OnSelectionChanged(false); };
      PathLinesController.MarkToRefreshAllPaths();
    }

    /// <summary>
    /// Hides every terrain visualization, then refreshes renderers for DefaultVisualization. The
    /// default stays hidden too unless a skinned mesh animator is present; RefreshVisualization
    /// later shows whichever object fits the tile.
    /// </summary>
    protected override void InitializeVisuals()
    {
      if (TerrainVisualizations != null)
      {
        foreach (var pair in TerrainVisualizations)
        {
          pair.Value.TrySetActive(false);
        }
      }

      _Sprite = GetSpriteToSet();

      if (DefaultVisualization)
      {
        RefreshRenderers(DefaultVisualization);

        if (!HasSkinnedMeshAnimator)
        {
          SetGameObjectVisibility(DefaultVisualization, false);
        }
      }
    }

    /// <summary>
    /// Height is the tallest skinned renderer, but at least 1, and width is the smallest horizontal
    /// extent among mesh renderers. Each valid mesh renderer sets length to the larger of the
    /// running width and its own larger horizontal extent. With no valid mesh renderer, width falls
    /// back to half the default length of 0.25, which is 0.125.
    /// </summary>
    private void CalculateCapsuleHeight()
    {
      CapsuleHeight = 1f;
      CapsuleWidth = float.MaxValue;
      CapsuleLength = 0.25f;

      foreach (var renderersHolderRendererData in RenderersHolder.SkinnedMeshRendererDataList)
      {
        if (renderersHolderRendererData.Renderer)
        {
          var size = renderersHolderRendererData.Renderer.bounds.size;
          CapsuleHeight = Mathf.Max(CapsuleHeight, size.y);
        }
      }

      foreach (var renderer in RenderersHolder.MeshRendererDataList)
      {
        if (renderer.Renderer)
        {
          var size = renderer.Renderer.bounds.size;
          CapsuleWidth = Mathf.Min(CapsuleWidth, Mathf.Min(size.x, size.z));
          CapsuleLength = Mathf.Max(CapsuleWidth, Mathf.Max(size.x, size.z));
        }
      }

      if (CapsuleWidth >= float.MaxValue)
      {
        CapsuleWidth = CapsuleLength * 0.5f;
      }
    }

    /// <summary>
    /// UnbindEvents removes the same command and default-view handlers added here.
    /// </summary>
    protected override void BindEvents()
    {
      base.BindEvents();
      Command.EventProgress += OnCommandUpdated;
      Command.EventCompleted += OnCommandCompleted;
      Command.EventCanceled += OnCommandCanceled;
      Command.EventEnteredNewTile += OnEnteredNewTile;

      DefaultView.EventShow += OnDefaultViewShow;
      DefaultView.EventHide += OnDefaultViewHide;
    }

    protected override void UnbindEvents()
    {
      base.UnbindEvents();
      // Command is checked because UnbindEvents also runs from OnDestroy.
      if (Command)
      {
        Command.EventProgress -= OnCommandUpdated;
        Command.EventCompleted -= OnCommandCompleted;
        Command.EventCanceled -= OnCommandCanceled;
        Command.EventEnteredNewTile -= OnEnteredNewTile;
      }

      DefaultView.EventShow -= OnDefaultViewShow;
      DefaultView.EventHide -= OnDefaultViewHide;
    }

    /// <summary>
    /// Deselects the capsule, detaches the three executor handlers, then disposes it.
    /// </summary>
    private void DestroyCapsule(PCLogisticRequestExecutor executor)
    {
      EventDeselected?.Invoke(this);
      executor.EventRequestProgressed -= OnExecutorRequestUpdated;
      executor.EventRequestCompleted -= DestroyCapsule;
      executor.EventRequestCanceled -= DestroyCapsule;
      Dispose();
    }

    protected override void OnDestroy()
    {
      UnbindEvents();
      // Deselection is announced only when PCGameController allows OnDestroy logic and the capsule
      // is still selected.
      if (PCGameController.CanExecuteOnDestroyMethod(this) && Selected)
      {
        EventDeselected?.Invoke(this);
      }

      AStarCapsules.Remove(this);

      if (ShouldOffsetToNeighborCapsule)
      {
        AStarCapsulesWithShouldOffsetToNeighborCapsule.Remove(this);
      }

      PathGridTiles = null;
      base.OnDestroy();
    }

    /// <summary>
    /// Movement stops outside active gameplay and while time is paused; LateUpdate does not check
    /// the pause.
    /// </summary>
    protected override void Update()
    {
      if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
      {
        return;
      }

      if (TimeManager.GetTimePaused)
      {
        return;
      }

      UpdatePosition();
    }

    protected override void LateUpdate()
    {
      if (!PCGameController.isDuringGameAndIsNotReloadingOrQuitting)
      {
        return;
      }

      if (Billboards != null)
      {
        Billboards.OnLateUpdate();
      }

      UpdateHighlight();
      UpdateSelection();
    }

    protected virtual void OnNewCommandAssigned()
    {
    }

    float VisualTraveledPosition;
    float PreviousTraveledPosition;
    int CurrentTraveledPosition;

    /// <summary>
    /// Returns the first index whose cumulative cost is at least travelCost, or the last index when
    /// travelCost exceeds all of them. With costs [2,4,6], a cost of 5 gives 2 and a cost of 7 also
    /// gives 2; an empty list gives -1.
    /// </summary>
    private int GetPathCostIDByTravelCost(float travelCost)
    {
      for (int i = 0; i < PathCosts.Count; i++)
      {
        if (travelCost <= PathCosts[i])
        {
          return i;
        }
      }

      return PathCosts.Count - 1;
    }

    float TickTimer;
    float LogisticTick;
    public float DeltaBetweenTiles;

    /// <summary>
    /// Interpolates a visual distance between the last two progress reports, finds the half-step it
    /// falls in and places the capsule proportionally along it. Returns true only when the
    /// transform actually moved.
    /// </summary>
    protected override bool UpdatePosition()
    {
      bool moved = false;
      if (PathGridTiles != null && PathGridTiles.Count > 1)
      {
        TickTimer += TimeManager.TickDeltaTime;
        // Mathf.Lerp clamps u, so once TickTimer passes LogisticTick the capsule holds at
        // CurrentTraveledPosition until the next OnCommandUpdated.
        float u = TickTimer / LogisticTick;

        VisualTraveledPosition = Mathf.Lerp(PreviousTraveledPosition, CurrentTraveledPosition, u);
        int prevTravelCost = GetPathCostIDByTravelCost(VisualTraveledPosition);
        // Two cost entries make one tile step, so half-step 5 belongs to tile step 2, which runs
        // from PathGridTiles[2] to PathGridTiles[3].
        int currentIndex = prevTravelCost / 2;
        bool newTile = CurrentPathTileIndex != currentIndex;
        CurrentPathTileIndex = currentIndex;
        NextPathTileIndex = CurrentPathTileIndex + 1;
        PCTerrainGridTile currentTile = PathGridTiles[CurrentPathTileIndex];
        PCTerrainGridTile nextTile = PathGridTiles[NextPathTileIndex];
        PreviousPathTileCenterPosition = currentTile.CenterPosition;
        NextPathTileCenterPosition = nextTile.CenterPosition;
        IsOnLadder = PCTerrainGridTile.IsLadderBetweenTiles(currentTile, nextTile);
        var t = u;
        var nextPathDistance = PathCosts[prevTravelCost];
        CurrentCostDiff = nextPathDistance;
        // The first half-step starts at cost 0, so its width is PathCosts[0] itself.
        if (prevTravelCost > 0)
        {
          CurrentCostDiff -= PathCosts[prevTravelCost - 1];
        }

        // Fraction through the current half-step. Example: costs [1,2,3,4] and a visual distance
        // of 2.5 give half-step 2, width 1 and t = 1 - (3 - 2.5) / 1 = 0.5. A zero-width half-step
        // counts as finished.
        t = CurrentCostDiff == 0f ? 1f : 1f - (nextPathDistance - VisualTraveledPosition) / CurrentCostDiff;

        // Climbing points are rebuilt only when the tile step changes, not on every frame.
        if (newTile)
        {
          ClimbingController.RecalculateInterpolatedPoints();
        }

        PrevToNextVector = NextPathTileCenterPosition - PreviousPathTileCenterPosition;
        UnityEngine.Vector3 thisFramePosition = transform.position;
        DeltaBetweenTiles = 0;
        Vector3 innerTileNeighbourCenterPosition =
          Vector3.Lerp(PreviousPathTileCenterPosition, NextPathTileCenterPosition, 0.5f);
        // DeltaBetweenTiles is progress over the whole tile step, from 0 to 1. Even half-steps
        // cover 0 to 0.5, from the current center to the midpoint; odd ones add 0.5 and run from
        // the midpoint to the next center. The example above gives 0.25.
        DeltaBetweenTiles = 0.5f * t;
        if (prevTravelCost % 2 == 0)
        {
          CurrentPathTileCenterPosition = UnityEngine.Vector3.Lerp(PreviousPathTileCenterPosition,
            innerTileNeighbourCenterPosition, t);
        }
        else
        {
          DeltaBetweenTiles += 0.5f;
          CurrentPathTileCenterPosition = UnityEngine.Vector3.Lerp(innerTileNeighbourCenterPosition,
            NextPathTileCenterPosition, t);
        }

        TargetVisualPosition = CurrentPathTileCenterPosition;
        ClimbingController.UpdatePositions(DeltaBetweenTiles);


        if (TargetVisualPosition.y < MinimumSinkIntoWaterHeight)
        {
          TargetVisualPosition.y = MinimumSinkIntoWaterHeight;
        }

        UpdateRotation();
        // SetPosition runs only when the point differs from the transform, so offsets, visuals and
        // EventPositionChanged are not refreshed while the capsule stands still.
        if (!thisFramePosition.IsAlmostEqual(TargetVisualPosition))
        {
          SetPosition(TargetVisualPosition, false, true);
          moved = true; // position changed
        }
      }

      return moved;
    }

    /// <summary>
    /// Chooses the tile used for visuals, adds the offsets to the given path point, then either
    /// lets the capsule fall onto the ground or places it directly.
    /// </summary>
    protected override void SetPosition(UnityEngine.Vector3 position, bool fixHeight = true,
      bool allowFreeFalling = true)
    {
      PCTerrainGridTile tile = TerrainGridController.GetTileAtPos(position);
      // Over water, a point more than 5% of a tile above the deep or shallow water level takes its
      // visualization from the tile the command last entered instead of from the water tile.
      if (NextVisualTravelTile != null && PCTerrainGridTile.Exist(tile))
      {
        if (tile.IsDeepWater())
        {
          if (position.y >
              TerrainGridController.WaterManager.DeepWaterLevel + 0.05f * TerrainGridController.UnitsPerTile)
          {
            tile = NextVisualTravelTile;
          }
        }
        else if (tile.IsShallowWater())
        {
          if (position.y >
              TerrainGridController.WaterManager.ShallowWaterLevel + 0.05f * TerrainGridController.UnitsPerTile)
          {
            tile = NextVisualTravelTile;
          }
        }
      }

      RefreshVisualization(tile);
      PositionWithoutOffset = position;
      // While climbing, spacing is skipped and the offset shrinks toward zero by 10 ×
      // TickDeltaTime per call, which keeps the capsule on the climbing line.
      if (ClimbingController.IsClimbing)
      {
        FallingSpeed = 0f;
        CurrentOffset = UnityEngine.Vector3.Lerp(CurrentOffset, UnityEngine.Vector3.zero, 10f * TimeManager.TickDeltaTime);
      }
      else
      {
        UnityEngine.Vector3 targetAdditionalOffsetByNeighbors = UnityEngine.Vector3.zero;
        if (ShouldOffsetToNeighborCapsule)
        {
          int detectedCapsulesCount = 0;
          UnityEngine.Vector3 PrevToNextVectorWithoutY = PrevToNextVector;
          PrevToNextVectorWithoutY.y = 0;
          // offsetDir points horizontally to the right of travel in Unity's left-handed axes, so
          // two capsules moving in opposite directions step to opposite sides.
          Vector3 offsetDir = -UnityEngine.Vector3.Cross(PrevToNextVectorWithoutY.normalized, UnityEngine.Vector3.up);
          foreach (var otherCapsule in AStarCapsulesWithShouldOffsetToNeighborCapsule)
          {
            if (otherCapsule != null && otherCapsule != this &&
                otherCapsule.GetType().Equals(GetType()))
            {
              Vector3 posDiff = otherCapsule.PositionWithoutOffset - PositionWithoutOffset;
              float posDiffMag = posDiff.magnitude;
              // Spacing starts within 90% of the combined lengths, with a full sideways push of a
              // quarter of the combined widths. Example: lengths 1 and 1 and widths 0.5 and 0.5
              // give 1.8 and 0.25; at a distance of 0.9, SmoothStep yields half, a push of 0.125.
              float desiredDistance = (CapsuleLength + otherCapsule.CapsuleLength) * 0.9f;
              if (desiredDistance > 0)
              {
                float offsetDistance = (CapsuleWidth + otherCapsule.CapsuleWidth) * 0.25f;
                if (offsetDistance > 0)
                {
                  if (posDiffMag < desiredDistance)
                  {
                    float desiredDistanceRate = posDiffMag / desiredDistance;
                    Vector3 tFO = offsetDir * offsetDistance;
                    targetAdditionalOffsetByNeighbors += new Vector3(
                      Mathf.SmoothStep(tFO.x, 0f, desiredDistanceRate), 0,
                      Mathf.SmoothStep(tFO.z, 0, desiredDistanceRate));

                    detectedCapsulesCount++;
                  }
                }
              }
            }
          }

          if (detectedCapsulesCount > 0)
          {
            // Averaging stops a crowd of nearby capsules from adding up several full offsets.
            targetAdditionalOffsetByNeighbors /= detectedCapsulesCount;
          }
        }

        if (ShouldOffsetToNeighborCollisionLayers.value != 0)
        {
          Vector3 currentDirection = PrevToNextVector;
          currentDirection.y = 0;
          currentDirection.Normalize();
          Vector3 sideDirection = Vector3.Cross(currentDirection, Vector3.up);
          int totalOffsetCount = 0;
          Vector3 totalOffset = Vector3.zero;
          // Samples three points along the body at the rear, middle and front, each casting a
          // short ray to both sides. Each hit pushes the capsule the ray's length away from that
          // side, and all hits are averaged.
          for (int da = -1; da <= 1; da++)
          {
            Vector3 raycastPosition = PositionWithoutOffset + (da * 0.5f * (CapsuleLength * currentDirection));
            for (int sidePlus = -1; sidePlus < 2; sidePlus += 2)
            {
              float detectRadius = CapsuleWidth * 0.45f;
              Vector3 sideOffset = sideDirection * sidePlus;
              Ray detectRay = new Ray(raycastPosition, sideOffset);
              if (Physics.RaycastNonAlloc(detectRay, OffsetToNeighborCollisionHitResult, detectRadius,
                    ShouldOffsetToNeighborCollisionLayers.value) > 0)
              {
                _ = OffsetToNeighborCollisionHitResult[0].point;
                totalOffset -= sideOffset * detectRadius;
                totalOffsetCount++;
              }
            }
          }

          if (totalOffsetCount > 0)
          {
            targetAdditionalOffsetByNeighbors += totalOffset / totalOffsetCount;
          }
        }

        // The neighbor push and the total offset each move only 1.5 × TickDeltaTime of the way per
        // call, so spacing changes appear gradually.
        AdditionalOffsetByNeighbor = Vector3.Lerp(AdditionalOffsetByNeighbor, targetAdditionalOffsetByNeighbors,
          1.5f * TimeManager.TickDeltaTime);

        UnityEngine.Vector3 targetOffset = UnityEngine.Vector3.Lerp(CurrentOffset,
          TargetOffsetFull + AdditionalOffsetByNeighbor, 1.5f * TimeManager.TickDeltaTime);
        UnityEngine.Vector3 desiredPos = position + targetOffset;
        PCTerrainGridTile desiredTile = TerrainGridController.GetTileAtPos(desiredPos);
        // If the broadened offset would land on a structure, or on a tile not reachable from the
        // real tile, the offset eases toward the unbroadened base instead. If either tile is
        // missing, the broad target stays.
        if (PCTerrainGridTile.Exist(desiredTile))
        {
          PCTerrainGridTile currentRealTile = TerrainGridController.GetTileAtPos(PositionWithoutOffset);
          if (PCTerrainGridTile.Exist(currentRealTile))
          {
            bool desiredTileIsAvailableToPass = desiredTile.IsOnAvailableRegion(currentRealTile, false);
            if (desiredTile.Content.IsStructure || !desiredTileIsAvailableToPass)
            {
              targetOffset = UnityEngine.Vector3.Lerp(CurrentOffset, TargetOffsetBase + AdditionalOffsetByNeighbor,
                1.5f * TimeManager.TickDeltaTime);
            }
          }
        }

        CurrentOffset = targetOffset;
      }

      position += CurrentOffset;

      // Falling runs only when the capsule is not climbing and CurrentOffset is almost equal to
      // TargetOffsetFull; an offset still easing or shifted by neighbors is placed directly,
      // clamped to MinimumSinkIntoWaterHeight. On a tile with a region connector, the fall is
      // capped above its gameplay height; otherwise -1 is passed.
      if (!ClimbingController.IsClimbing && CurrentOffset.IsAlmostEqual(TargetOffsetFull))
      {
        SetPositionByFalling(position, true, false,
          tile.HasRegionConnector(false)
            ? tile.GameplayHeight + CapsuleSpawner.TerrainGridManager.MaxHeightDifferenceAllowingWorkersWalk
            : -1);
      }
      else
      {
        if (position.y < MinimumSinkIntoWaterHeight)
        {
          position.y = MinimumSinkIntoWaterHeight;
        }

        SetTransformPosition(position);
      }

      UpdateVehicleActivation();
      EventPositionChanged?.Invoke();
    }

    /// <summary>
    /// Faces the travel direction, or against the climbing surface normal while climbing, and
    /// derives AnimationSpeed from the path cost per tile.
    /// </summary>
    protected override void UpdateRotation()
    {
      CurrentDir = PrevToNextVector.normalized;

      int NeighbourMargin = TerrainGridController.UnitsPerTile;
      // RotationSpeedUp adds a temporary boost to the turn rate and drains by TickDeltaTime per
      // call, down to 0.
      float dirStep = (2f + RotationSpeedUp) * AnimationSpeed;
      if (RotationSpeedUp > 0f)
      {
        RotationSpeedUp -= TimeManager.TickDeltaTime;
        if (RotationSpeedUp < 0f)
        {
          RotationSpeedUp = 0f;
        }
      }

      var distance = PrevToNextVector.magnitude;
      // maxDist is the center-to-center distance in tiles, at least 0.01. Example: centers one
      // tile apart with a half-step cost width of 2 give AnimationSpeed = AnimationSpeedMultiplier
      // / 2, so costlier steps animate more slowly.
      float maxDist = Mathf.Max(0.01f, distance / NeighbourMargin);
      if (!LockAnimationSpeed)
      {
        AnimationSpeed = AnimationSpeedMultiplier / (CurrentCostDiff / maxDist);
      }

      if (ClimbingController.IsClimbing)
      {
        CurrentDir = -ClimbingController.PathHitNormal;
      }
      else
      {
        CurrentDir.y = 0;
      }

      if (CurrentDir.IsNotZero())
      {
        CurrentDir.Normalize();
        // Until WasFirstRotation is set, the rotation snaps to the direction; after that it slerps
        // at dirStep × TickDeltaTime.
        if (WasFirstRotation)
        {
          SetTransformRotation(UnityEngine.Quaternion.Slerp(transform.rotation,
            UnityEngine.Quaternion.LookRotation(CurrentDir),
            dirStep * TimeManager.TickDeltaTime));
        }
        else
        {
          SetTransformRotation(UnityEngine.Quaternion.LookRotation(CurrentDir));
        }
      }

      base.UpdateRotation();
    }

    private Vector3 AdjustYPosition(Vector3 position)
    {
      return AdjustYPosition(position, CurrentVisualTravelTile);
    }

    /// <summary>
    /// Only records the tile; RefreshVisualization applies it during a later SetPosition.
    /// </summary>
    private void OnEnteredNewTile(PCTerrainGridTile tile)
    {
      NextVisualTravelTile = tile;
    }

    /// <summary>
    /// Makes the tile-based choice only when the command has entered a new tile and the tile under
    /// the capsule is not the one already applied. Roads and platforms use DefaultVisualization,
    /// other structures leave the choice null, and plain terrain looks up its type in
    /// TerrainVisualizations. A vehicle is wanted only for a non-default choice on an enclosed
    /// water tile.
    /// </summary>
    private void RefreshVisualization(PCTerrainGridTile currentVisualTile)
    {
      if (CurrentVisualTravelTile != NextVisualTravelTile && CurrentVisualTravelTile != currentVisualTile)
      {
        CurrentVisualTravelTile = NextVisualTravelTile;
        currentVisualTile = CurrentVisualTravelTile;
        if (currentVisualTile == null)
        {
          return;
        }

        PreferredVisualization = null;
        if (currentVisualTile.TryGetStructure(out var structure))
        {
          if (structure.IsOrWillBeRoad())
          {
            PreferredVisualization = DefaultVisualization;
          }
        }
        else if (currentVisualTile.IsPlatformTile())
        {
          PreferredVisualization = DefaultVisualization;
        }
        else if (TerrainVisualizations == null ||
                 !TerrainVisualizations.TryGetValue(currentVisualTile.DefinitionAsset.Data.Type,
                   out PreferredVisualization))
        {
          PreferredVisualization = DefaultVisualization;
        }

        ShouldVehicleActivate = PreferredVisualization != DefaultVisualization &&
                                CurrentVisualTravelTile.DefinitionAsset.Data.Type ==
                                PCDataTilesTuple.EType.EnclosedWaterTile;
        UpdateVehicleActivation();
        // Swaps immediately only when nothing is shown; otherwise the swap waits for
        // UpdateVehicleActivation or the branch below.
        if (!CurrentVisualization)
        {
          SwapVisualization();
        }
      }
      else if (!IsVehicleActive && !ShouldVehicleActivate && CurrentVisualization != PreferredVisualization)
      {
        SwapVisualization();
      }
    }

    /// <summary>
    /// A vehicle activates only when the capsule is not climbing and is at most 10% of a tile above
    /// the shallow water level; deactivation happens immediately. Both paths swap the visualization
    /// before updating IsVehicleActive.
    /// </summary>
    private void UpdateVehicleActivation()
    {
      if (IsVehicleActive != ShouldVehicleActivate)
      {
        if (ShouldVehicleActivate)
        {
          if (!ClimbingController.IsClimbing && transform.position.y <=
              TerrainGridController.WaterManager.ShallowWaterLevel + 0.1f * TerrainGridController.UnitsPerTile)
          {
            SwapVisualization();
            IsVehicleActive = true;
          }
        }
        else
        {
          SwapVisualization();
          IsVehicleActive = false;
        }
      }
    }

    /// <summary>
    /// Hides the outgoing object only when it differs from the preferred one and hiding is allowed:
    /// always without a skinned mesh animator or with an active vehicle, and otherwise only when no
    /// vehicle is pending and either the default may be hidden or the outgoing object is not the
    /// default. Renderers are refreshed only on a real change.
    /// </summary>
    private void SwapVisualization()
    {
      var currentDifferPreferred = PreferredVisualization != CurrentVisualization;
      if (currentDifferPreferred && CurrentVisualization)
      {
        if (!HasSkinnedMeshAnimator || IsVehicleActive || (!ShouldVehicleActivate &&
                                                           (CanDeactivateDefaultVisualization ||
                                                            CurrentVisualization != DefaultVisualization)))
        {
          SetGameObjectVisibility(CurrentVisualization, false);
        }
      }

      CurrentVisualization = PreferredVisualization;
      if (!CurrentVisualization)
      {
        return;
      }

      SetGameObjectVisibility(CurrentVisualization, true);
      if (currentDifferPreferred)
      {
        RefreshRenderers(CurrentVisualization);
      }
    }

    /// <summary>
    /// Highlighting counts as selection for these events.
    /// </summary>
    protected override void OnStateChanged()
    {
      base.OnStateChanged();
      if (Selected || Highlighted)
      {
        EventSelected?.Invoke(this);
      }
      else
      {
        EventDeselected?.Invoke(this);
      }
    }

    private void OnExecutorRequestUpdated(PCLogisticRequestExecutor obj)
    {
      OnCommandUpdated(obj.GetExecutedRequestTraveledDistance(), obj.GetExecutedRequestDistance());
    }

    /// <summary>
    /// Starts a new interpolation window from the distance currently shown to the newly reported
    /// one.
    /// </summary>
    private void OnCommandUpdated(int traveledLogisticDistance, int logisticDistance)
    {
      PreviousTraveledPosition = VisualTraveledPosition;
      CurrentTraveledPosition = traveledLogisticDistance;
      TickTimer = 0;
      DeltaBetweenTiles = 0.0f;
    }

    protected virtual void OnCommandCompleted()
    {
      Dispose();
    }

    protected virtual void OnCommandCanceled()
    {
      Dispose();
    }

    protected void Deselect()
    {
      EventDeselected?.Invoke(this);
    }

    protected void RemoveBillboards()
    {
      if (Billboards != null)
      {
        Billboards.Dispose();
      }
    }

    protected virtual void OnDefaultViewShow()
    {
    }

    private void OnDefaultViewHide()
    {
      RemoveBillboards();
    }

    /// <summary>
    /// Picks a random point inside a circle of radius OffsetRangePerTile × UnitsPerTile on the XZ
    /// plane; with 0.4 and 10 units per tile, the point lies within 4 units of the path.
    /// </summary>
    private void UpdateOffset()
    {
      if (OffsetRangePerTile.IsAlmostEqual(0))
      {
        TargetOffsetBase = UnityEngine.Vector3.zero;
        return;
      }

      var randomVector2 =
        UnityEngine.Random.insideUnitCircle * (OffsetRangePerTile * TerrainGridController.TerrainGridManager.UnitsPerTile);
      TargetOffsetBase = new UnityEngine.Vector3(randomVector2.x, 0f, randomVector2.y);
    }
  }
}
