/*
 * Draws the cluster overlay on the terrain grid and keeps the cluster state for that overlay. It
 * listens to the cluster, building and logistic managers and to the clusters view, and creates one
 * world-view object per cluster. State changes mostly just call
 * MarkToRefreshClustersAvailableToDisplayByColorIndex, which sets a dirty flag. The real work
 * happens when a caller invokes TryHighlightTiles. When the flag is set, that method rebuilds the
 * colour-index-to-clusters dictionary, stamps a bit mask into each tile, and writes wall and range
 * pixels into the interaction texture. Otherwise it only re-checks the tiles it painted last time.
 * While construction mode is on, OnUpdate tracks the tile under the planned building or road and
 * special-selects the clusters whose range covers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using PC.TerrainGrid;
using PC.UI;
using PC.WorldView;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using VM;
using static VM.VMSerializableScriptableObject;
using Zenject;

namespace PC
{
  public class PCClusterController : SerializedMonoBehaviour
  {
    /// <summary>
    /// Centre tile that UpdateForConstructionMode last processed, compared by reference so the
    /// cluster scan runs only when the hovered tile changes; null forces the next call to
    /// recompute.
    /// </summary>
    private PC.TerrainGrid.PCTerrainGridTile BuildingToConstructCenterTile;

    /// <summary>
    /// Array snapshot of TilesToColorRefresh, reused while its length still matches the list; it is
    /// set to null whenever a tile is added so the next pass copies the list again.
    /// </summary>
    private PCTerrainGridTile[] _TilesToColorRefreshArray;
    /// <summary>
    /// Maps a colour index to the clusters drawn in that colour. It is null until
    /// TryRecreateClustersAvailableToDisplayByColorIndex first builds it, and that null also counts
    /// as needing a refresh.
    /// </summary>
    private Dictionary<Int32, System.Collections.Generic.List<IClusterData>> ClustersAvailableToDisplayByColorIndex;
    private Int32 ClustersAvailableToDisplayByColorIndexRefreshedAtFrame;
    private Boolean DoRefreshClustersAvailableToDisplayByColorIndex;
    private Boolean DoRefreshInteractionTexture;

    /// <summary>
    /// Reusable buffer for one colour group's tiles during a rebuild, cleared before each group so
    /// no allocation is made per group.
    /// </summary>
    private List<PCTerrainGridTile> AllClusterTilesInRangeCache = new List<PCTerrainGridTile>();
    /// <summary>
    /// Tiles written to the interaction texture during the last rebuild; ClearInteractionTexture
    /// resets them and RefreshInteractionTexture re-checks them. A tile can appear more than once,
    /// for example as a wall and as a range tile.
    /// </summary>
    private List<PCTerrainGridTile> TilesToColorRefresh = new List<PCTerrainGridTile>();
    /// <summary>
    /// Colour indices 45 to 49 are reserved overlay colours. UpdateMaskInTiles subtracts 45 from
    /// each key to get a bit position, so these five map to mask bits 0 to 4.
    /// </summary>
    public const Int32 ClusterReconstructingColorIndex = 45;
    public const Int32 ClusterWallTileColorIndex = 46;
    public const Int32 OutOfClusterRangeTileColorIndex = 47;
    public const Int32 InactiveClusterColorIndex = 48;
    public const Int32 SpecialSelectionColorIndex = 49;
    public const Single ClusterTileColorIntensity = 0.15F;

    [Inject]
    private PCClusterManager ClusterManager;
    [Inject]
    private IGameManager GameManager;
    [Inject]
    private PCBuildingManager BuildingManager;
    [Inject]
    private PCLogisticManager LogisticManager;
    [Inject]
    private PCTerrainGridManager TerrainGridManager;
    [Inject(Id = EViewType.Clusters)]
    private LazyInject<IView> ViewClusters;
    [Inject]
    private GenericMonoFactory MonoFactory;
    [Inject]
    private VMGenericFactory Factory;
    [Inject]
    private LazyInject<PCTerrainGridSelectionController> GridSelectionController;

    [Inject]
    private LazyInject<PCClusterDivideSelectionController> ClusterDivideSelectionController;

    public event Action<PCCluster> EventToggleClusterDetail;
    public event Action<PCCluster, PCCluster> EventShowClusterTransfer;
    public event Action EventHideClusterTransfer;

    public event Action EventClusterRangesActivated;
    public event Action EventClusterRangesDeactivated;

    /// <summary>
    /// Clusters currently shown in range colours; TryRecreateClustersAvailableToDisplayByColorIndex
    /// reads this list, but nothing in this class adds to it.
    /// </summary>
    public List<PCWorldViewCluster> SelectedClusters { get; private set; } = new List<PCWorldViewCluster>();
    /// <summary>
    /// Clusters whose range covers the planned building or road; GetClasterColorIndex gives them
    /// SpecialSelectionColorIndex instead of their own colour.
    /// </summary>
    public List<PCWorldViewCluster> SpecialSelectedClusters { get; private set; } = new List<PCWorldViewCluster>();
    public List<PCWorldViewCluster> CurrentClustersWorldViewList { get; private set; } = new List<PCWorldViewCluster>();
    public PCWorldViewCluster CurrentlyManagedCluster { get; private set; }

    public Boolean IsCurrentlyManagedCluster()
    {
      return CurrentlyManagedCluster != null;
    }

    /// <summary>
    /// Clusters drawn in InactiveClusterColorIndex. They are added to the colour dictionary before
    /// the selected clusters.
    /// </summary>
    public HashSet<IClusterData> InvalidClusters { get; private set; } = new HashSet<IClusterData>();

    [field: SerializeField] public List<PCConstructionCommand> BuildingConstructionCommands { get; private set; } = new List<PCConstructionCommand>();
    [field: SerializeField] public List<PCDeconstructionCommand> BuildingDeconstructionCommands
    {
      get;
      private set;
    } = new List<PCDeconstructionCommand>();

    public Boolean ConstructionModeOn { get; private set; }
    public PCBuilding BuildingToConstruct { get; private set; }
    public PCBuildingInstance BuildingInstanceToUpgrade { get; private set; }
    public PCLogisticRoad RoadToConstruct { get; private set; }
    public Boolean BuildingToConstructOverlappingWithCluster { get; private set; }

    public event Action<Boolean> EventTransferModeChanged;

    /// <summary>
    /// The setter raises EventTransferModeChanged on every assignment, even when the value is
    /// unchanged; SetIsInTransferModeWithoutNotify changes the flag without raising it.
    /// </summary>
    public Boolean IsInTransferMode
    {
      get => _IsInTransferMode;
      set
      {
        _IsInTransferMode = value;
        EventTransferModeChanged?.Invoke(value);
      }
    }

    private Boolean _IsInTransferMode;

    public UnityEngine.Sprite ClusterTransferIcon;
    public UnityEngine.Sprite ClusterInactiveIcon;

    public void SetIsInTransferModeWithoutNotify(Boolean active)
    {
      _IsInTransferMode = active;
    }

    /// <summary>
    /// When the game is not ready yet, set-up is deferred to EventGameReadyToPlay; otherwise it
    /// runs at once.
    /// </summary>
    private void Start()
    {
      if (!GameManager.IsGameReadyToPlay())
      {
        GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
        return;
      }

      OnGameReadyToPlay();
    }

    private void OnGameReadyToPlay()
    {
      // Drops the ready listener in case set-up was reached through the event, so a later ready
      // signal does not bind everything twice.
      GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);
      ClusterManager.GetState().EventClusterCreated += OnClusterCreated;
      ClusterManager.GetState().EventNonSerializedClustersStateChanged += OnClustersStateChanged;

      // Creates views for clusters that already existed before the EventClusterCreated
      // subscription, by passing each one through the same handler.
      BindCurrentClusters();

      PCBuildingManagerState buildingManagerState = BuildingManager.GetState();
      buildingManagerState.EventNonSerializedConstructionModeOn += OnConstructionModeOn;
      buildingManagerState.EventNonSerializedConstructionModeOff += OnConstructionModeOff;
      buildingManagerState.EventConstructionCommandCreated += OnConstructionCommandCreated;
      buildingManagerState.EventConstructionCommandDisposed += OnConstructionCommandDisposed;
      buildingManagerState.EventDeconstructionCommandCreated += OnDeconstructionCommandCreated;
      buildingManagerState.EventDeconstructionCommandDisposed += OnDeconstructionCommandDisposed;

      PCLogisticManagerState logisticManagerState = LogisticManager.GetState();
      logisticManagerState.EventNonSerializedConstructionModeOn += OnConstructionModeOn;
      logisticManagerState.EventNonSerializedConstructionModeOff += OnConstructionModeOff;

      // Each view handler is removed before it is added, so a repeated set-up leaves one
      // subscription rather than two.
      ViewClusters.Value.EventShow -= OnShowClusterView;
      ViewClusters.Value.EventShow += OnShowClusterView;
      ViewClusters.Value.EventHide -= OnHideClusterView;
      ViewClusters.Value.EventHide += OnHideClusterView;

      MarkToRefreshClustersAvailableToDisplayByColorIndex();
    }

    /// <summary>
    /// Unsubscribing from the managers and the view is skipped while
    /// PCGameController.gameReloadingOrQuitting is set. The event fields, lists and caches below
    /// are cleared in every case.
    /// </summary>
    private void OnDestroy()
    {
      GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;

      if (!PCGameController.gameReloadingOrQuitting)
      {
        ViewClusters.Value.EventShow -= OnShowClusterView;
        ViewClusters.Value.EventHide -= OnHideClusterView;

        ClusterManager.GetState().EventClusterCreated -= OnClusterCreated;
        ClusterManager.GetState().EventNonSerializedClustersStateChanged -= OnClustersStateChanged;

        PCBuildingManagerState buildingManagerState = BuildingManager.GetState();
        buildingManagerState.EventNonSerializedConstructionModeOn -= OnConstructionModeOn;
        buildingManagerState.EventNonSerializedConstructionModeOff -= OnConstructionModeOff;
        buildingManagerState.EventConstructionCommandCreated -= OnConstructionCommandCreated;
        buildingManagerState.EventConstructionCommandDisposed -= OnConstructionCommandDisposed;
        buildingManagerState.EventDeconstructionCommandCreated -= OnDeconstructionCommandCreated;
        buildingManagerState.EventDeconstructionCommandDisposed -= OnDeconstructionCommandDisposed;

        PCLogisticManagerState logisticManagerState = LogisticManager.GetState();
        logisticManagerState.EventNonSerializedConstructionModeOn -= OnConstructionModeOn;
        logisticManagerState.EventNonSerializedConstructionModeOff -= OnConstructionModeOff;
      }

      EventToggleClusterDetail = null;
      EventShowClusterTransfer = null;
      EventHideClusterTransfer = null;
      EventClusterRangesActivated = null;
      EventClusterRangesDeactivated = null;
      SelectedClusters?.Clear();
      SpecialSelectedClusters?.Clear();
      CurrentClustersWorldViewList?.Clear();
      InvalidClusters?.Clear();
      CurrentlyManagedCluster = null;
      BuildingConstructionCommands?.Clear();
      BuildingDeconstructionCommands?.Clear();
      BuildingToConstruct = null;
      BuildingInstanceToUpgrade = null;
      RoadToConstruct = null;
      BuildingToConstructCenterTile = null;
      AllClusterTilesInRangeCache?.Clear();
      TilesToColorRefresh?.Clear();
      _TilesToColorRefreshArray = null;
      ClustersAvailableToDisplayByColorIndex = null;
      EventTransferModeChanged = null;
    }

    private void BindCurrentClusters()
    {
      foreach (PCCluster cluster in ClusterManager.GetState().Clusters)
      {
        OnClusterCreated(cluster);
      }
    }

    /// <summary>
    /// Called after almost every state change. It marks the colour dictionary for rebuild, has the
    /// grid selection controller clear interaction pixels in all sections, and flags a texture
    /// refresh. The rebuild itself waits for TryHighlightTiles.
    /// </summary>
    public void MarkToRefreshClustersAvailableToDisplayByColorIndex()
    {
      DoRefreshClustersAvailableToDisplayByColorIndex = true;
      GridSelectionController.Value.MarkToClearInteractionPixelsForAllSections();
      MarkToRefreshInteractionTexture();
    }

    public void MarkToRefreshInteractionTexture()
    {
      DoRefreshInteractionTexture = true;
    }

    /// <summary>
    /// These four handlers mirror the building manager's command lists and trigger a redraw. Remove
    /// does nothing if the command is not in the list.
    /// </summary>
    private void OnConstructionCommandCreated(PCConstructionCommand constructionCommand)
    {
      BuildingConstructionCommands.Add(constructionCommand);
      MarkToRefreshClustersAvailableToDisplayByColorIndex();
    }

    private void OnConstructionCommandDisposed(PCConstructionCommand constructionCommand)
    {
      BuildingConstructionCommands.Remove(constructionCommand);
      MarkToRefreshClustersAvailableToDisplayByColorIndex();
    }

    private void OnDeconstructionCommandCreated(PCDeconstructionCommand deconstructionCommand)
    {
      BuildingDeconstructionCommands.Add(deconstructionCommand);
      MarkToRefreshClustersAvailableToDisplayByColorIndex();
    }

    private void OnDeconstructionCommandDisposed(PCDeconstructionCommand deconstructionCommand)
    {
      BuildingDeconstructionCommands.Remove(deconstructionCommand);
      MarkToRefreshClustersAvailableToDisplayByColorIndex();
    }

    /// <summary>
    /// Both the building and the logistic manager raise this event, so the guard turns later calls
    /// into no-ops once the mode is already off.
    /// </summary>
    private void OnConstructionModeOff()
    {
      if (!ConstructionModeOn)
      {
        return;
      }

      ConstructionModeOn = false;
      BuildingToConstructOverlappingWithCluster = false;
      BuildingToConstruct = null;
      BuildingInstanceToUpgrade = null;
      RoadToConstruct = null;
      foreach (PCCluster cluster in ClusterManager.GetState().Clusters)
      {
        cluster.DeselectCluster();
      }

      // Walked from the end so the loop stays valid if deselecting removes entries from this list.
      for (Int32 i = SpecialSelectedClusters.Count - 1; i >= 0; i--)
      {
        SpecialSelectedClusters[i].Cluster.SpecialDeselectCluster();
      }

      // Clearing the stored tile makes the next construction session rescan clusters even if the
      // cursor has not moved.
      BuildingToConstructCenterTile = null;
      EventClusterRangesDeactivated?.Invoke();
    }

    /// <summary>
    /// Entry point for building placement or upgrade. It resets the overlap flag before the shared
    /// step selects every cluster.
    /// </summary>
    private void OnConstructionModeOn(PCBuilding building, PCBuildingInstance buildingInstanceToUpgrade)
    {
      BuildingToConstruct = building;
      BuildingInstanceToUpgrade = buildingInstanceToUpgrade;
      BuildingToConstructOverlappingWithCluster = false;
      OnConstructionModeOn();
    }

    /// <summary>
    /// Only walls and region connectors turn on the cluster overlay. Any other road returns early,
    /// so ConstructionModeOn stays false and RoadToConstruct stays unset.
    /// </summary>
    private void OnConstructionModeOn(PCLogisticRoad road)
    {
      if (!road.IsWall() && !road.IsRegionsConnector())
      {
        return;
      }

      RoadToConstruct = road;
      OnConstructionModeOn();
    }

    /// <summary>
    /// Shared by both construction-mode entry points. It selects every cluster so all ranges are
    /// visible, then raises EventClusterRangesActivated.
    /// </summary>
    private void OnConstructionModeOn()
    {
      ConstructionModeOn = true;
      foreach (PCCluster cluster in ClusterManager.GetState().Clusters)
      {
        cluster.SelectCluster();
      }

      EventClusterRangesActivated?.Invoke();
    }

    /// <summary>
    /// The view object is created as a child of this controller's transform. If the clusters view
    /// is already showing, the new cluster is selected and its billboard shown at once, because
    /// OnShowClusterView has already run for the others.
    /// </summary>
    private void OnClusterCreated(PCCluster cluster)
    {
      MarkToRefreshClustersAvailableToDisplayByColorIndex();
      PCWorldViewCluster view = MonoFactory.Create<PCWorldViewCluster>(transform);
      view.Initialize(this, cluster);
      if (ViewClusters.Value.IsActiveView())
      {
        cluster.SelectCluster();
        view.ShowClusterBillboard();
      }
    }

    private void OnClustersStateChanged()
    {
      MarkToRefreshClustersAvailableToDisplayByColorIndex();
      ViewClusters.Value.IsActiveView();
    }

    public void InvokeEventToggleClusterDetail(PCCluster cluster)
    {
      EventToggleClusterDetail?.Invoke(cluster);
    }

    public void InvokeEventShowClusterTransfer(PCCluster fromCluster, PCCluster toCluster)
    {
      EventShowClusterTransfer?.Invoke(fromCluster, toCluster);
    }

    public void ShowClustersBillboards()
    {
      CurrentClustersWorldViewList.ForEach(clusterView => clusterView.ShowClusterBillboard());
      EventClusterRangesActivated?.Invoke();
    }

    /// <summary>
    /// Returns the mean VisualPosition of the cluster's buildings that can join it. For example,
    /// buildings at (0,0,0) and (4,0,2) give (2,0,1). With no such building the result stays at
    /// Vector3.zero instead of dividing by zero.
    /// </summary>
    private Vector3 CalculateClusterBillboardOffset(PCCluster cluster)
    {
      Vector3 position = Vector3.zero;
      Int32 buildingsInClusterCount = 0;
      foreach (PCBuildingInstance buildingInstance in cluster.ClusterBuildingManager.BuildingInstances)
      {
        if (!buildingInstance.CanJoinCluster())
        {
          continue;
        }

        position += buildingInstance.GetStructureInstance().VisualPosition;
        buildingsInClusterCount++;
      }

      return buildingsInClusterCount > 0 ? position / buildingsInClusterCount : position;
    }

    private void OnClusterBillboardClicked(PCCluster cluster)
    {
      Debug.Log("show cluster " + cluster.GetClusterName());
    }

    /// <summary>
    /// Releases the managed cluster first, which also unblocks special tooltips and marks a redraw,
    /// before hiding the billboards.
    /// </summary>
    public void HideClustersBillboards()
    {
      UnsetCurrentlyManagedCluster();
      CurrentClustersWorldViewList.ForEach(clusterView => clusterView.HideClusterBillboard());
      EventClusterRangesDeactivated?.Invoke();
    }

    private void OnShowClusterView()
    {
      ShowClustersBillboards();
      MarkToRefreshClustersAvailableToDisplayByColorIndex();
    }

    private void OnHideClusterView()
    {
      HideClustersBillboards();
      EventHideClusterTransfer?.Invoke();
    }

    public void OnUpdate()
    {
      UpdateForConstructionMode();
    }

    /// <summary>
    /// When upgrading, the centre tile is the existing instance's own tile, so it stays fixed. For
    /// a new placement it follows the grid selection controller's centre tile.
    /// </summary>
    private void UpdateForConstructionMode()
    {
      if (!ConstructionModeOn)
      {
        return;
      }

      PCTerrainGridTile mouseOverTile;
      if (BuildingInstanceToUpgrade != null)
      {
        mouseOverTile = BuildingInstanceToUpgrade.GetStructureInstance().CenterTile;
      }
      else
      {
        mouseOverTile = GridSelectionController.Value.GetCenterTileForStructureToBuild();
      }

      if (ReferenceEquals(BuildingToConstructCenterTile, mouseOverTile))
      {
        return;
      }

      BuildingToConstructCenterTile = mouseOverTile;
      // The old and new special selections are compared as sets so only the clusters that actually
      // changed get a select or deselect call.
      var oldSpecialSelection = new HashSet<PCCluster>();
      var newSpecialSelection = new HashSet<PCCluster>();


      Int32 length = SpecialSelectedClusters.Count;
      if (length > 0)
      {
        for (Int32 i = length - 1; i >= 0; i--)
        {
          oldSpecialSelection.Add(SpecialSelectedClusters[i].Cluster);
        }
      }
      // Buildings test the cluster's own IsInRange, while roads test the cluster's building
      // manager range. If both a building and a road are set, clusters matching either test are
      // collected.
      if (BuildingToConstruct != null)
      {
        BuildingToConstructOverlappingWithCluster = false;
        foreach (PCCluster cluster in ClusterManager.GetState().Clusters)
        {
          if (!cluster.IsInRange(BuildingToConstructCenterTile))
          {
            continue;
          }

          newSpecialSelection.Add(cluster);
          BuildingToConstructOverlappingWithCluster = true;
        }
      }

      if (RoadToConstruct != null)
      {
        foreach (PCCluster cluster in ClusterManager.GetState().Clusters)
        {
          if (!cluster.ClusterBuildingManager.IsInRange(mouseOverTile))
          {
            continue;
          }

          newSpecialSelection.Add(cluster);
        }
      }

      // Remove both checks membership and strips kept clusters out of the new set, so afterwards
      // the new set holds only the additions. For example, old {A,B} and new {B,C} deselect A,
      // select C and leave B untouched.
      Boolean clustersChanged = false;
      foreach (PCCluster cluster in oldSpecialSelection)
      {
        if (!newSpecialSelection.Remove(cluster))
        {
          cluster.SpecialDeselectCluster();
          clustersChanged = true;
        }
      }

      foreach (PCCluster cluster in newSpecialSelection)
      {
        cluster.SpecialSelectCluster();
        clustersChanged = true;
      }

      if (clustersChanged)
      {
        MarkToRefreshClustersAvailableToDisplayByColorIndex();
      }
    }

    /// <summary>
    /// Does nothing for the view that is already managed. Otherwise the previous view is notified
    /// and released through UnsetCurrentlyManagedCluster. Special tooltips stay blocked while any
    /// cluster is managed.
    /// </summary>
    public void SetCurrentlyManagedCluster(PCWorldViewCluster clusterView)
    {
      if (CurrentlyManagedCluster != clusterView)
      {
        UnsetCurrentlyManagedCluster();
        CurrentlyManagedCluster = clusterView;
        VMFixedTooltipController.Get().ToggleBlockSpecialTooltips(true);
        MarkToRefreshClustersAvailableToDisplayByColorIndex();
      }
    }

    /// <summary>
    /// Safe to call when nothing is managed; it still unblocks tooltips and marks a redraw.
    /// </summary>
    public void UnsetCurrentlyManagedCluster()
    {
      CurrentlyManagedCluster?.NotifyUnsetAsCurrentlyManaged();
      CurrentlyManagedCluster = null;
      VMFixedTooltipController.Get().ToggleBlockSpecialTooltips(false);
      MarkToRefreshClustersAvailableToDisplayByColorIndex();
    }

    /// <summary>
    /// Returns false, and touches nothing, when the view is hidden, construction mode is off and
    /// there are no selected, special-selected or invalid clusters. Otherwise it returns true after
    /// a full rebuild when dirty, or an incremental refresh when not.
    /// </summary>
    public Boolean TryHighlightTiles()
    {
      if (!IsActiveView() && SelectedClusters.Count <= 0 && SpecialSelectedClusters.Count <= 0 && InvalidClusters.Count <= 0 &&
          !IsSomeNewConstructionToDisplay())
      {
        return false;
      }

      if (ShouldRefreshClustersAvailableToDisplayByColorIndex())
      {
        // Previously painted tiles are reset before the new layout is written, so tiles that
        // dropped out of every cluster do not keep their old colour.
        ClearInteractionTexture();
        var tilesInAllClusters = new HashSet<PCTerrainGridTile>();
        var outOfClusterRangeTiles = new List<PCTerrainGridTile>();

        ClustersAvailableToDisplayByColorIndex = TryRecreateClustersAvailableToDisplayByColorIndex();
        // One frame stamp is used for the whole rebuild. It marks tiles already placed in a colour
        // group so they are not added again.
        Int32 changeFrameStamp = Time.frameCount;


        // Collects the walls of every displayed cluster into one set, so a wall shared by two
        // clusters is painted once, and paints them in ClusterWallTileColorIndex before the range
        // tiles.
        foreach (KeyValuePair<Int32, List<IClusterData>> keyValuePair in ClustersAvailableToDisplayByColorIndex)
        {
          foreach (IClusterData cluster in keyValuePair.Value)
          {
            PCCluster pcCluster = cluster.GetCluster();
            if (pcCluster)
            {
              tilesInAllClusters.AddRange(pcCluster.ClusterBuildingManager.Walls);
            }
          }
        }

        AddWallsToInteractionTexture(tilesInAllClusters);
        Color outOfClusterRangePixelColor = GetTileColorForShader(OutOfClusterRangeTileColorIndex, 0, 0,
          1F);




        foreach (KeyValuePair<Int32, List<IClusterData>> keyValuePair in ClustersAvailableToDisplayByColorIndex)
        {
          Int32 colorIndex = keyValuePair.Key;
          List<IClusterData> listOfCluster = keyValuePair.Value;
          void FillAllClusterTilesInRangeCache()
          {
            foreach (IClusterData cluster in listOfCluster.ToArray())
            {
              foreach (PCTerrainGridTile tile in cluster.Tiles)
              {
                // A tile already stamped in this frame is skipped, so a tile covered by clusters
                // of two colour groups goes only into the group that reaches it first.
                if (tile.ClusterHighlightCacheData.AllClusterTilesInRange_IsInStamp != changeFrameStamp)
                {
                  AllClusterTilesInRangeCache.Add(tile);
                  tile.ClusterHighlightCacheData.AllClusterTilesInRange_IsInStamp = changeFrameStamp;
                }
              }
            }
          }
          Color precalculatedColor = GetTileColorForShader(colorIndex, 0, 0, 1f);
          AllClusterTilesInRangeCache.Clear();
          FillAllClusterTilesInRangeCache();
          AddTilesInRangeToInteractionTexture(AllClusterTilesInRangeCache, colorIndex,
            precalculatedColor);
        }




        // outOfClusterRangeTiles is not filled anywhere in this method, so this call receives an
        // empty list.
        AddTilesOutOfRangeToInteractionTexture(outOfClusterRangeTiles, OutOfClusterRangeTileColorIndex,
          outOfClusterRangePixelColor);
      }
      else
      {
        RefreshInteractionTexture();
      }

      // DoRefreshInteractionTexture is cleared on both paths.
      DoRefreshInteractionTexture = false;
      return true;
    }

    /// <summary>
    /// Resets only tiles that no editing mode is highlighting, so editing-mode highlights survive a
    /// rebuild. The tile list and its snapshot are emptied afterwards.
    /// </summary>
    private void ClearInteractionTexture()
    {
      Int32 length = TilesToColorRefresh.Count;
      if (length > 0)
      {

        if (_TilesToColorRefreshArray == null || _TilesToColorRefreshArray.Length != length)
        {
          _TilesToColorRefreshArray = TilesToColorRefresh.ToArray();
        }
        for (Int32 i = 0; i < length; i++)
        {
          PCTerrainGridTile tileToColorRefresh = _TilesToColorRefreshArray[i];
          if (tileToColorRefresh.HighlightedByEditingMode == PCTerrainGridTile.EHighlightByEditingModeType.NoHighlight)
          {
            tileToColorRefresh.TryClearInteractionPixel();
          }
        }

        TilesToColorRefresh.Clear();
        _TilesToColorRefreshArray = null;
      }

      _TilesToColorRefreshArray = null;
    }

    /// <summary>
    /// Incremental path: it re-runs the per-tile cluster pixel check, passing the current frame, on
    /// the tiles painted during the last rebuild and not highlighted by an editing mode. The list
    /// itself is left unchanged.
    /// </summary>
    private void RefreshInteractionTexture()
    {
      var frame = Time.frameCount;
      Int32 length = TilesToColorRefresh.Count;
      if (length > 0)
      {
        if (_TilesToColorRefreshArray == null || _TilesToColorRefreshArray.Length != length)
        {
          _TilesToColorRefreshArray = TilesToColorRefresh.ToArray();
        }
        ref PCTerrainGridTile[] array = ref _TilesToColorRefreshArray;
        for (Int32 i = 0; i < length; i++)
        {
          PCTerrainGridTile tileToColorRefresh = array[i];
          if (tileToColorRefresh.HighlightedByEditingMode == PCTerrainGridTile.EHighlightByEditingModeType.NoHighlight)
          {
            tileToColorRefresh.TryUpdateClusterInteractionPixelWithAllChecks(frame);
          }
        }
      }
    }

    /// <summary>
    /// These two wrappers skip empty sets and paint every tile in the given set with one fixed
    /// reserved colour.
    /// </summary>
    private void AddWallsToInteractionTexture(HashSet<PCTerrainGridTile> allObstaclesInRanges)
    {
      if (allObstaclesInRanges.Count > 0)
      {
        Color pixelColor = GetTileColorForShader(ClusterWallTileColorIndex, 0, 0, 1F);
        AddRangeToInteractionTexture(allObstaclesInRanges, ClusterWallTileColorIndex, pixelColor);
      }
    }

    private void AddInvalidTilesToInteractionTexture(HashSet<PCTerrainGridTile> allInvalidTilesInRanges)
    {
      if (allInvalidTilesInRanges.Count > 0)
      {
        Color pixelColor = GetTileColorForShader(InactiveClusterColorIndex, 0, 0, 1F);
        AddRangeToInteractionTexture(allInvalidTilesInRanges, InactiveClusterColorIndex, pixelColor);
      }
    }

    private void AddTilesInRangeToInteractionTexture(IEnumerable<PCTerrainGridTile> tilesInRange, Int32 colorIndex,
      Color precalculatedColor)
    {
      AddRangeToInteractionTexture(tilesInRange, colorIndex, precalculatedColor);
    }

    private void AddTilesOutOfRangeToInteractionTexture(IEnumerable<PCTerrainGridTile> tilesOutOfRange,
      Int32 colorIndex,
      Color precalculatedColor)
    {
      AddRangeToInteractionTexture(tilesOutOfRange, colorIndex, precalculatedColor);
    }

    public Boolean IsActiveView()
    {
      return ViewClusters.Value.IsActiveView();
    }

    /// <summary>
    /// Writes each tile's pixel from the precalculated colour. The alpha channel is replaced by the
    /// tile's cluster bit mask as a whole number, for example 24 for a tile in both an inactive and
    /// a special-selected cluster. A null sequence is ignored.
    /// </summary>
    public void AddRangeToInteractionTexture(IEnumerable<PCTerrainGridTile> tilesInRange,
      Int32 colorIndex, Color precalculatedColor)
    {
      if (tilesInRange == null)
      {
        return;
      }

      Int32 currentFrame = Time.frameCount;
      Color pixelColor = precalculatedColor;
      PCTerrainGridTile[] tiles = tilesInRange.ToArray();
      Int32 length = tiles.Length;
      PCTerrainGridTile.ClusterHighlightTileCacheData data=null;
      for (Int32 i = 0; i < length; i++)
      {
        PCTerrainGridTile tile = tiles[i];
        void TryUpdateUpdateInteractionPixelForTile()
        {
          data = tile.ClusterHighlightCacheData;
          pixelColor.a = data.ClusterBitMask;
          pixelColor.b = precalculatedColor.b;
          if (tile.HighlightedByEditingMode != PCTerrainGridTile.EHighlightByEditingModeType.Highlight)
          {
            // If the tile already shows a visible pixel with a positive blue channel, that blue
            // value is kept, so an effect index written earlier is not overwritten by the zero
            // effect in precalculatedColor.
            if (!tile.LastInteractionTexturePixelColorAlphaIsZero && tile.LastInteractionTexturePixelColor.b > 0F)
            {
              pixelColor.b = tile.LastInteractionTexturePixelColor.b;
            }

            tile.TryUpdateInteractionPixel(pixelColor,updateOnlyHighlightedTiles:false,checkIsClearColor:false,updateFrameChecked:currentFrame);
          }

          // The colour is cached on the tile, and the tile is queued for later refresh, even when
          // the editing-mode highlight prevented the write.
          data.InteractionPixelColor = pixelColor;
          TilesToColorRefresh.Add(tile);
          _TilesToColorRefreshArray = null;
        }
        TryUpdateUpdateInteractionPixelForTile();
      }
    }

    /// <summary>
    /// Looks only in the cached dictionary, without rebuilding it. It returns false when the
    /// dictionary is null or has no entry for the colour, and otherwise does a linear Contains over
    /// each cluster's tiles.
    /// </summary>
    private Boolean ClasterHaveTile(Int32 matchByColorIndex,PCTerrainGridTile tile)
    {
      List<IClusterData> data=null;
      var dict = GetClustersAvailableToDisplayByColorIndex();
      if (dict !=null && dict.TryGetValue(matchByColorIndex, out data))
      {
        foreach (IClusterData cd in data)
        {
          if (cd.Tiles.Contains(tile))
          {
            return true;
          }
        }
      }

      return false;
    }

    private Boolean ShouldRefreshClustersAvailableToDisplayByColorIndex()
    {
      return DoRefreshClustersAvailableToDisplayByColorIndex || ClustersAvailableToDisplayByColorIndex == null;
    }

    /// <summary>
    /// Returns the cached dictionary as is, which may be stale or null before the first rebuild.
    /// </summary>
    public Dictionary<Int32, List<IClusterData>> GetClustersAvailableToDisplayByColorIndex()
    {
      return ClustersAvailableToDisplayByColorIndex;
    }

    /// <summary>
    /// Returns the cached dictionary unless it is dirty or null. A rebuild lists invalid clusters
    /// under InactiveClusterColorIndex first, then selected clusters under GetClasterColorIndex. A
    /// cluster that is both invalid and selected appears in two lists. The rebuild also clears the
    /// dirty flag and updates the tile bit masks.
    /// </summary>
    public Dictionary<Int32, List<IClusterData>> TryRecreateClustersAvailableToDisplayByColorIndex()
    {
      if (!ShouldRefreshClustersAvailableToDisplayByColorIndex())
      {
        return ClustersAvailableToDisplayByColorIndex;
      }

      Dictionary<Int32, List<IClusterData>> dict = new Dictionary<Int32, List<IClusterData>>();

      void TryAddToDict(Int32 colorIndex, IClusterData cluster)
      {
        // Clusters with no tiles never get an entry, so a colour whose clusters are all empty has
        // no key at all.
        if (cluster.Tiles.Count <= 0) return;
        List<IClusterData> list = null;
        if (!dict.TryGetValue(colorIndex, out list))
        {
          dict.Add(colorIndex, list = new List<IClusterData>());
        }

        list.Add(cluster);
      }

      foreach (IClusterData cluster in InvalidClusters)
      {
        TryAddToDict(InactiveClusterColorIndex, cluster);
      }

      foreach (PCWorldViewCluster cluster in SelectedClusters)
      {
        TryAddToDict(GetClasterColorIndex(cluster), cluster.Cluster);
      }

      ClustersAvailableToDisplayByColorIndex = dict;
      DoRefreshClustersAvailableToDisplayByColorIndex = false;
      ClustersAvailableToDisplayByColorIndexRefreshedAtFrame = Time.frameCount;
      UpdateMaskInTiles();

      return dict;
    }

    private void UpdateMaskInTiles()
    {
      Int32 curFrame = Time.frameCount;
      foreach (KeyValuePair<Int32, List<IClusterData>> keyValuePair in ClustersAvailableToDisplayByColorIndex)
      {
        // Keys are shifted so that the index held in ClusterReconstructingColorIndex maps to bit
        // 0. Example: InactiveClusterColorIndex 48 becomes 3, giving mask bit 1 << 3 = 8, and
        // SpecialSelectionColorIndex 49 becomes 4, giving bit 16. A district's own colour, below
        // 45, sets no bit.
        Int32 colorIndex = keyValuePair.Key - ClusterReconstructingColorIndex;
        IClusterData[] clusters = keyValuePair.Value.ToArray();
        for (Int32 i = 0, max = clusters.Length; i < max; i++)
        {
          foreach (PCTerrainGridTile tile in clusters[i].Tiles)
          {
            void UpdateMaskInTile()
            {
              PCTerrainGridTile.ClusterHighlightTileCacheData data = tile.ClusterHighlightCacheData;
              // The mask is reset only at the first visit in a frame, so bits from several colour
              // groups accumulate: a tile in an inactive cluster (bit 8) and a special-selected
              // one (bit 16) ends with 24.
              if (data.ClusterBitMaskFrame != curFrame)
              {
                data.ClusterBitMaskFrame = curFrame;
                data.ClusterBitMask = 0;
              }
              switch (colorIndex)
              {
                // Shifted indices below 0 or above 16 set no bit, so clusters with such keys
                // still get tiles drawn but add nothing to the mask.
                case < 0 or > 16:
                  break;
                default:
                  Int32 i1 = 1 << colorIndex;
                  data.ClusterBitMask |= i1;
                  break;
              }
            }
            UpdateMaskInTile();
          }
        }
      }
    }

    /// <summary>
    /// Construction mode alone is enough to keep TryHighlightTiles running, even with the clusters
    /// view hidden.
    /// </summary>
    private Boolean IsSomeNewConstructionToDisplay()
    {
      return ConstructionModeOn;
    }

    /// <summary>
    /// Active clusters use their own colour index and inactive ones use InactiveClusterColorIndex.
    /// Special selection overrides both: an inactive cluster covering the planned building still
    /// gets 49.
    /// </summary>
    private Int32 GetClasterColorIndex(PCWorldViewCluster worldViewCluster)
    {
      Int32 colorIndex = worldViewCluster.Cluster.Active ? worldViewCluster.Cluster.ColorIndex : InactiveClusterColorIndex;
      if (SpecialSelectedClusters.Contains(worldViewCluster))
      {
        colorIndex = SpecialSelectionColorIndex;
      }

      return colorIndex;
    }

    /// <summary>
    /// Packs indices into colour channels as index / 256. For example, colour index 47 gives red of
    /// about 0.1836, and zero outline and effect give green and blue of 0. Callers pass intensity
    /// 1, which AddRangeToInteractionTexture then replaces with the bit mask.
    /// </summary>
    private Color GetTileColorForShader(Int32 colorIndex, Int32 outlineStyleIndex, Int32 effectIndex, Single intensity)
    {
      return new Color(colorIndex / 256F, outlineStyleIndex / 256F, effectIndex / 256F, intensity);
    }
  }
}
