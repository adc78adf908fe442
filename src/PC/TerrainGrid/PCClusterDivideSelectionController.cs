/*
 * Runs the in-world editing of cluster walls while the cluster view is active. Each OnUpdate finds
 * the tile under the cursor and highlights the wall section nearest to it. Input then goes one of
 * two ways: selecting and deleting existing wall sections (Joining), or building a new divider
 * point by point (Dividing). The editing state is never stored. A live NewClusterDivider means
 * Dividing, and a non-empty selection means Joining. Edits only raise a dirty flag; a later
 * TryRecalculateTilesForWallGroups lets the divider recompute its wall groups and rebuilds the
 * preview walls and point markers from two object pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using Zenject;

namespace PC.TerrainGrid
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class PCClusterDivideSelectionController : SerializedMonoBehaviour
    {
        [Inject] private PC.PCInput.IInputManager InputManager;
        [Inject] private PC.PCClusterManager ClusterManager;
        [Inject] private PCTerrainGridManager TerrainGridManager;
        [Inject] private PC.Laws.PCLawManager LawManager;

        /// <summary>
        /// The walls under the cursor, kept in chain order from one free end to the other by
        /// HighlightWallSectionAroundWall. The list is cleared and refilled on most frames by
        /// TryHighlightWallSectionUnderCursor.
        /// </summary>
        public List<PC.PCClusterWall> HighlightedWallSection { get; private set; } = new List<PC.PCClusterWall>();

        [SerializeField] private PC.PCClusterController ClusterController;
        [SerializeField] private PCTerrainGridController TerrainGridController;
        [SerializeField] private PCTerrainGridSelectionController TerrainGridSelectionController;
        [Inject] private LazyInject<WorldView.PCWorldViewController> WorldViewController;

        /// <summary>
        /// Raised by SelectCurrentHighlightedWallSection so that the next UpdateBasicInput skips
        /// its click-to-clear step once. That same call lowers it again, so it protects a fresh
        /// selection for exactly one pass.
        /// </summary>
        private bool UpdateWithSelection = false;

        /// <summary>
        /// The walls marked for removal. A plain selection replaces the whole set, and Ctrl adds to
        /// it. A non-empty set puts the controller in the Joining state.
        /// </summary>
        public HashSet<PC.PCClusterWall> SelectedWallSection { get; private set; } = new HashSet<PC.PCClusterWall>();

        /// <summary>
        /// Inactive wall preview objects waiting for reuse. CreateVisualWall takes from the front,
        /// and ReturnVisualWallToPool appends to the back.
        /// </summary>
        [NonSerialized] public List<VisualObjectData> VisualWallObjectsPool = new List<VisualObjectData>();
        /// <summary>
        /// The wall previews currently shown, keyed by wall struct, so each wall gets at most one
        /// preview object per rebuild.
        /// </summary>
        [NonSerialized] public Dictionary<PC.WallBetweenTwoTilesStruct, VisualObjectData> WallBetweenTwoTilesStructToVisualObjects = new Dictionary<PC.WallBetweenTwoTilesStruct, VisualObjectData>();

        /// <summary>
        /// Inactive point marker objects waiting for reuse. They are handled the same way as the
        /// wall pool.
        /// </summary>
        [NonSerialized] public List<VisualObjectData> VisualPointObjectsPool = new List<VisualObjectData>();
        /// <summary>
        /// The point markers currently shown, keyed by final world position after the terrain and
        /// water height snap. Lookups rely on exact Vector3 equality.
        /// </summary>
        [NonSerialized] public Dictionary<Vector3, VisualObjectData> PointToVisualObjects = new Dictionary<Vector3, VisualObjectData>();

        /// <summary>
        /// Half a tile in x and z, with no y component; for UnitsPerTile 2 it is (1, 0, 1). It is
        /// subtracted from the cursor before the tile lookup, added to tile centers when markers
        /// are placed, and its x serves as the snap radius in FixProposeForDividerPointByNeighbor.
        /// </summary>
        private Vector3 HalfTileOffset;

        [Inject(Id = PC.UI.EViewType.Clusters)] private LazyInject<PC.UI.IView> ClustersFilter;
        /// <summary>
        /// Non-null exactly while dividing. CurrentEditingState reads it first, so Dividing
        /// outranks any wall selection.
        /// </summary>
        public PC.PCClustersDivider NewClusterDivider { get; private set; }
        /// <summary>
        /// The tile the next divider point would use, after every adjustment in
        /// UpdateProposeForDividerPoint. PreviousProposeForDividerPoint keeps last frame's value so
        /// a change can be detected.
        /// </summary>
        public PCTerrainGridTile ProposeForDividerPoint { get; private set; }
        public PCTerrainGridTile PreviousProposeForDividerPoint { get; private set; }

        /// <summary>
        /// One-shot guards. Each flag is set when its action fires and cleared only once the
        /// triggering input is no longer reported, so a held button acts once per press.
        /// </summary>
        private bool JustSubmited = false;
        private bool JustDeletePressed = false;
        private bool JustCanceled = false;
        /// <summary>
        /// Cleared while the right button is held and the mouse moves past the interaction
        /// threshold, so the release that ends that drag does not count as cancel. It is set again
        /// once the right button is neither held nor released.
        /// </summary>
        private bool CanCancelByMouse = false;

        public Vector3 CurrentCursorGroundPos { get; private set; }
        public Vector3 CurrentCursorGroundPosWithOffset { get; private set; }
        public PCTerrainGridTile CurrentTileUnderCursor { get; private set; }
        public PCTerrainGridTile PrevTileUnderCursor { get; private set; }
        /// <summary>
        /// The raw result of GetClosestClusterEdgeTile, before the structure and neighbor
        /// corrections. It is passed along with the corrected point to
        /// RecalculateTilesForWallGroups.
        /// </summary>
        public PCTerrainGridTile ClusterEdgePoint { get; private set; }

        /// <summary>
        /// Dirty flag for the divider's wall groups and all preview visuals. It is consumed by
        /// TryRecalculateTilesForWallGroupsIfNeeded, and also cleared by any direct
        /// TryRecalculateTilesForWallGroups call.
        /// </summary>
        private bool DoRecalculateTilesForWallGroups = false;

        public bool IsWallSectionHighlighted => HighlightedWallSection != null && HighlightedWallSection.Count > 0;

        public bool IsWallSectionSelected => SelectedWallSection != null && SelectedWallSection.Count > 0;


        public enum EditingState
        {
            None,
            Dividing,
            Joining
        }

        /// <summary>
        /// Derived on every read, so it changes as soon as the divider is set or dropped or the
        /// selection is filled or emptied. Code that must compare the state before and after a step
        /// has to take a snapshot first, as OnUpdate does.
        /// </summary>
        private EditingState CurrentEditingState
        {
            get
            {
                if (NewClusterDivider != null)
                {
                    return EditingState.Dividing;
                }
                else if (IsWallSectionSelected)
                {
                    return EditingState.Joining;
                }
                else
                {
                    return EditingState.None;
                }
            }
        }

        private void Awake()
        {
            HalfTileOffset = new Vector3(0.5f * TerrainGridManager.UnitsPerTile, 0.0f,
                0.5f * TerrainGridManager.UnitsPerTile);
        }

        /// <summary>
        /// A UI cancel only turns off flag mode on the selection controller. Hiding the cluster
        /// view drops any edit in progress through OnClusterViewDisabled.
        /// </summary>
        private void Start()
        {
            InputManager.UICancelButtonDown += CancelFlagMode;
            ClustersFilter.Value.EventHide += OnClusterViewDisabled;
        }

        /// <summary>
        /// True only when an edit is in progress and the cluster view is showing. A selection left
        /// over while the view is hidden does not count.
        /// </summary>
        public bool IsActiveEditing()
        {
            return CurrentEditingState != EditingState.None && ClustersFilter.Value.IsActiveView();
        }

        /// <summary>
        /// Both modes are dropped, then any pending redraw is flushed, so the previews are taken
        /// down in the same call rather than waiting for an OnUpdate that exits early while the
        /// view is hidden.
        /// </summary>
        private void OnClusterViewDisabled()
        {
            CancelDividing();
            CancelJoining();
            TryRecalculateTilesForWallGroupsIfNeeded();
        }

        private void CancelJoining()
        {
            UnhighlightWallSection();
            UnselectWallSection();
        }

        /// <summary>
        /// Builds the longest wall chain through targetWall that passes no junction. It starts from
        /// the target's uncrossed run inside its own divider. It then keeps extending the chain at
        /// its front, and after that at its back, by following the free end to exactly one other
        /// wall and splicing in that wall's uncrossed run. A dead end, or a point where two or more
        /// walls meet, stops growth on that side. The result replaces the highlight and marks a
        /// redraw.
        /// </summary>
        public void HighlightWallSectionAroundWall(PC.PCClusterWall targetWall)
        {
            HighlightedWallSection.Clear();
            List<PC.PCClusterWall> wallsAroundTargetWall = GetNonCrossedWallSectionAroundWall(targetWall);

            // The front is tried first. When nothing more can be added there, the loop switches to
            // the back and runs one more pass. It ends when a back pass adds nothing.
            bool didAddWall = false;
            bool didAddAtStart = true;

            do
            {
                didAddWall = false;

                // The && and || short-circuit so that only one of GetStartPoint or GetEndPoint
                // runs, and both write the same startPointPos.
                if ((didAddAtStart && GetStartPoint(wallsAroundTargetWall, out Vector2 startPointPos)) || (!didAddAtStart && GetEndPoint(wallsAroundTargetWall, out startPointPos)))
                {
                    // The outermost wall on the side being extended. Candidate neighbors are
                    // gathered around it, and a spliced section must not repeat it.
                    PC.PCClusterWall startOrEndWall = wallsAroundTargetWall[didAddAtStart ? 0 : wallsAroundTargetWall.Count - 1];
                    HashSet<PC.PCClusterWall> connectedWalls = new HashSet<PC.PCClusterWall>();

                    // Collects walls near the outer wall that are not yet in the chain and have an
                    // end exactly at the free point. Both coordinates are compared with
                    // IsAlmostEqual.
                    void GetAnyOtherConnectedWalls()
                    {
                        foreach (PC.PCClusterWall wall in GetWallsToCheckConnection(startOrEndWall))
                        {
                            if (wall != startOrEndWall && !wallsAroundTargetWall.Contains(wall))
                            {
                                foreach (Vector2 ends in wall.OppositeTiles.GetWallEndsPositions())
                                {
                                    if (startPointPos.x.IsAlmostEqual(ends.x) && startPointPos.y.IsAlmostEqual(ends.y))
                                    {
                                        connectedWalls.Add(wall);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    GetAnyOtherConnectedWalls();

                    // Exactly one touching wall means a plain joint that the chain may pass
                    // through. None is a dead end, and two or more are a junction where the
                    // section stops.
                    if (connectedWalls.Count == 1)
                    {
                        PC.PCClusterWall sharedWall = didAddAtStart ? connectedWalls.First() : connectedWalls.Last();
                        // The neighbor's own uncrossed run may start or end with the wall the
                        // chain came from. That wall is trimmed from either end so it is not added
                        // twice.
                        List<PC.PCClusterWall> sharedWallSection = GetNonCrossedWallSectionAroundWall(sharedWall);

                        if (sharedWallSection.Count > 0 && sharedWallSection.First() == startOrEndWall)
                        {
                            sharedWallSection.RemoveAt(0);
                        }
                        if (sharedWallSection.Count > 0 && sharedWallSection.Last() == startOrEndWall)
                        {
                            sharedWallSection.RemoveAt(sharedWallSection.Count - 1);
                        }

                        if (sharedWallSection.Count > 0)
                        {
                            // The spliced run must meet the chain at sharedWall. When extending
                            // the front, sharedWall should come last. For example, with the chain
                            // [A, B] and a run [S, T] where S touches A's free end, the run is
                            // reversed to [T, S] and the result is [T, S, A, B]. When extending
                            // the back, sharedWall should come first.
                            if ((didAddAtStart ? (sharedWallSection.First()) : (sharedWallSection.Last())) == sharedWall)
                            {
                                sharedWallSection.Reverse();
                            }

                            if (didAddAtStart)
                            {
                                wallsAroundTargetWall.InsertRange(0, sharedWallSection);
                            }
                            else
                            {
                                wallsAroundTargetWall.AddRange(sharedWallSection);
                            }
                            didAddWall = true;
                        }
                    }
                }

                // The first failure at the front does not end the loop. It switches to extending
                // the back and forces one more iteration.
                if (!didAddWall && didAddAtStart)
                {
                    didAddAtStart = false;
                    didAddWall = true;
                }
            } while (didAddWall);

            if (!wallsAroundTargetWall.IsNullOrEmpty())
            {
                HighlightedWallSection.AddRange(wallsAroundTargetWall);
            }
            MarkToRecalculateTilesForWallGroups();
        }

        private bool GetStartPoint(List<PC.PCClusterWall> walls, out Vector2 pos)
        {
            return GetPointPosition(walls, out pos, true);
        }

        private bool GetEndPoint(List<PC.PCClusterWall> walls, out Vector2 pos)
        {
            return GetPointPosition(walls, out pos, false);
        }

        /// <summary>
        /// Returns the free end of the chain's first or last wall, meaning the end not shared with
        /// its neighbor inside the chain. For example, with walls A from (0,0) to (1,0) and B from
        /// (1,0) to (2,0), the start is (0,0) and the end is (2,0). An empty list gives false and
        /// (0,0).
        /// </summary>
        private bool GetPointPosition(List<PC.PCClusterWall> walls, out Vector2 pos, bool startRatherEnd)
        {
            pos = Vector2.zero;

            if (walls.IsNullOrEmpty())
            {
                return false;
            }

            int wallsCout = walls.Count;

            if (wallsCout == 1)
            {
                // A lone wall has no neighbor to rule out an end. Index 0 of its end list counts
                // as the start and index 1 as the end.
                pos = walls[0].OppositeTiles.GetWallEndsPositions()[startRatherEnd ? 0 : 1];
                return true;
            }

            
            List<Vector2> startOrEndWallEndsPositions = walls[startRatherEnd ? 0 : wallsCout - 1].OppositeTiles.GetWallEndsPositions();
            List<Vector2> secondStartOrEndWallEndsPositions = walls[startRatherEnd ? 1 : wallsCout - 2].OppositeTiles.GetWallEndsPositions();

            foreach (var end1 in startOrEndWallEndsPositions)
            {
                bool isThisEnd = false;

                foreach (var end0 in secondStartOrEndWallEndsPositions)
                {
                    if (end1.x.IsAlmostEqual(end0.x) && end1.y.IsAlmostEqual(end0.y))
                    {
                        isThisEnd = true;
                        break;
                    }
                }

                if (!isThisEnd)
                {
                    pos = end1;
                    return true;
                }
            }

            // If every end of the outer wall is also an end of its neighbor, pos stays at zero
            // while true is still returned.
            return true;
        }

        /// <summary>
        /// Walks the target's divider segments in stored order and keeps the run of consecutive
        /// walls that share an end point with no foreign wall meeting there. A gap or junction
        /// before the target restarts the run at the current wall, and the first one after the
        /// target ends the walk. For example, with segments [A, B, C, D], a junction between B and
        /// C, and target D, the result is [C, D]. A null target gives an empty list, and a wall
        /// without a parent divider gives just itself.
        /// </summary>
        private List<PC.PCClusterWall> GetNonCrossedWallSectionAroundWall(PC.PCClusterWall targetWall)
        {
            List<PC.PCClusterWall> wallsAroundTargetWall = new List<PC.PCClusterWall>();

            if (targetWall == null)
            {
                return wallsAroundTargetWall;
            }

            // Checked through Unity's object truthiness, so a destroyed divider counts as absent.
            if (!targetWall.ParentClustersDivider)
            {
                wallsAroundTargetWall.Add(targetWall);
            }
            else
            {
                // Copied to a list so the chain can be searched with Contains while other walls
                // are being tested.
                List<PC.PCClusterWall> clustersDividerSegmentsChain = targetWall.ParentClustersDivider.WallSegments.ToList();

                if (clustersDividerSegmentsChain.Count > 0)
                {
                    bool wasTargetWallReached = false;
                    PC.PCClusterWall prevWall = null;

                    foreach (PC.PCClusterWall wall in clustersDividerSegmentsChain)
                    {
                        bool isCrossed = false;

                        if (prevWall == null)
                        {
                            wallsAroundTargetWall.Add(wall);
                        }
                        else
                        {
                            // Looks for an end point shared by the previous and current segment.
                            // If there is none, the two are not joined and the run breaks there.
                            Vector2 pointBetween = Vector2.zero;
                            bool hasPointBetween = false;

                            {
                                WallBetweenTwoTilesStruct prevWallOpposite = prevWall.OppositeTiles;
                                foreach (Vector2 prevWallEnds in prevWallOpposite.GetWallEndsPositions())
                                {
                                    foreach (Vector2 wallEnds in wall.OppositeTiles.GetWallEndsPositions())
                                    {
                                        if (prevWallEnds.x.IsAlmostEqual(wallEnds.x) && prevWallEnds.y.IsAlmostEqual(wallEnds.y))
                                        {
                                            pointBetween = wallEnds;
                                            hasPointBetween = true;
                                            break;
                                        }
                                    }

                                    if (hasPointBetween)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (!hasPointBetween)
                            {
                                isCrossed = true;
                            }
                            else
                            {
                                HashSet<PC.PCClusterWall> connectedWalls = new HashSet<PC.PCClusterWall>();

                                // A wall outside this divider's own chain that touches the joint
                                // means another divider meets the chain there, which breaks the
                                // run just as a gap does.
                                foreach (PC.PCClusterWall wallToCheck in GetWallsToCheckConnection(prevWall, wall))
                                {
                                    if (wallToCheck != wall && wallToCheck != prevWall && !clustersDividerSegmentsChain.Contains(wallToCheck))
                                    {
                                        foreach (Vector2 wallToCheckEnds in wallToCheck.OppositeTiles.GetWallEndsPositions())
                                        {
                                            if (pointBetween.x.IsAlmostEqual(wallToCheckEnds.x) && pointBetween.y.IsAlmostEqual(wallToCheckEnds.y))
                                            {
                                                connectedWalls.Add(wallToCheck);
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (connectedWalls.Count > 0)
                                {
                                    isCrossed = true;
                                }
                            }


                            if (isCrossed)
                            {
                                // Before the target is reached, a break discards everything so far
                                // and restarts with the current wall. After the target, the
                                // crossed wall is not added, and the walk stops right below.
                                if (!wasTargetWallReached)
                                {
                                    wallsAroundTargetWall.Clear();
                                    wallsAroundTargetWall.Add(wall);

                                }
                            }
                            else
                            {
                                wallsAroundTargetWall.Add(wall);
                            }
                        }

                        prevWall = wall;

                        if (wasTargetWallReached && isCrossed)
                        {
                            break;
                        }

                        if (wall == targetWall)
                        {
                            wasTargetWallReached = true;
                        }
                    }
                }
            }
            return wallsAroundTargetWall;
        }

        /// <summary>
        /// Gathers the ClusterWalls registered on each given wall's LeftOrBottomTile and its four
        /// orthogonal neighbors. Null tiles are skipped, and the set removes duplicates. This is
        /// only a candidate list; callers still compare end positions to find real connections.
        /// </summary>
        private HashSet<PC.PCClusterWall> GetWallsToCheckConnection(params PC.PCClusterWall[] walls)
        {
            HashSet<PCTerrainGridTile> tilesAroundWalls = new HashSet<PCTerrainGridTile>();
            foreach (var wall in walls)
            {
                tilesAroundWalls.AddRange(wall.LeftOrBottomTile.GetNeighborTiles
                (
                    (0, 0),
                    (-1, 0),
                    (1, 0),
                    (0, -1),
                    (0, 1)
                ));
            }

            HashSet<PC.PCClusterWall> wallsToCheck = new HashSet<PC.PCClusterWall>();
            foreach (var tile in tilesAroundWalls)
            {
                if (tile != null)
                {
                    wallsToCheck.AddRange(tile.ClusterWalls);
                }
            }

            return wallsToCheck;
        }

        public void UnhighlightWallSection()
        {
            if (HighlightedWallSection.Count > 0)
            {
                HighlightedWallSection.Clear();
                MarkToRecalculateTilesForWallGroups();
            }
        }

        /// <summary>
        /// Ctrl adds the highlighted walls to the current selection. Otherwise the selection is
        /// replaced by a new set built from the highlight, which puts the controller into Joining
        /// if the highlight was non-empty.
        /// </summary>
        public void SelectCurrentHighlightedWallSection()
        {
            UpdateWithSelection = true;

            if (InputManager.IsLeftControl)
            {
                SelectedWallSection.AddRange(HighlightedWallSection.ToHashSet());
            }
            else
            {
                SelectedWallSection = HighlightedWallSection.ToHashSet();
            }

            MarkToRecalculateTilesForWallGroups();
        }

        /// <summary>
        /// Called from the current divider's EventInvalidClustersTilesChanged. Any previously
        /// flagged invalid clusters are cleared, and the divider's own invalid cluster is added
        /// when it reports one. A display refresh is requested each time the list changes.
        /// </summary>
        public void OnInvalidClustersTilesChanged(PC.PCClustersDivider sourceDivider)
        {
            if (!ClusterController.InvalidClusters.IsNullOrEmpty())
            {
                ClusterController.InvalidClusters.Clear();
                ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
            }

            if (sourceDivider && sourceDivider.IsInvalidCluster)
            {
                ClusterController.InvalidClusters.Add(sourceDivider.InvalidCluster);
                ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
            }
        }

        private void CancelFlagMode()
        {
            TerrainGridSelectionController.ClusterFlagMode = false;
        }

        /// <summary>
        /// Starts a divider only when the law state allows district administration and no edit is
        /// in progress. Removing the handler before adding it keeps a single subscription if the
        /// manager hands out the same divider instance again.
        /// </summary>
        private void StartDividing()
        {
            PC.Laws.PCLawManagerState lawManagerState = LawManager.GetState();
            if (!lawManagerState.IsAvailableDistrictAdministration)
            {
                return;
            }

            if (CurrentEditingState != EditingState.None)
            {
                return;
            }

            if (NewClusterDivider == null)
            {
                NewClusterDivider = ClusterManager.GetNewClustersDivider();

                NewClusterDivider.EventInvalidClustersTilesChanged -= OnInvalidClustersTilesChanged;
                NewClusterDivider.EventInvalidClustersTilesChanged += OnInvalidClustersTilesChanged;

                MarkToRecalculateTilesForWallGroups();
            }
        }

        /// <summary>
        /// Does nothing unless dividing. It resets every input guard, clears and unsubscribes the
        /// divider, and drops the reference, which moves the derived state back to None or Joining.
        /// Previews are removed at once rather than through the dirty flag.
        /// </summary>
        private void CancelDividing()
        {
            if (CurrentEditingState != EditingState.Dividing)
            {
                return;
            }

            JustDeletePressed = false;
            JustSubmited = false;
            JustCanceled = false;
            CanCancelByMouse = true;

            NewClusterDivider.Clear();
            NewClusterDivider.EventInvalidClustersTilesChanged -= OnInvalidClustersTilesChanged;
            NewClusterDivider = null;
            RemoveVisuals();
        }

        /// <summary>
        /// Pressed while a wall selection exists (Joining), the toggle does nothing.
        /// </summary>
        public void OnToggleClusterDividingModeButtonDown()
        {
            if (CurrentEditingState == EditingState.None)
            {
                StartDividing();
            }
            else if (CurrentEditingState == EditingState.Dividing)
            {
                CancelDividing();
            }
        }

        /// <summary>
        /// The segments are applied first and the manager then releases its new divider. Only after
        /// that does CancelDividing clear, unsubscribe and drop the local reference.
        /// </summary>
        private void ApplyNewClusterDivider()
        {
            if (CurrentEditingState != EditingState.Dividing)
            {
                return;
            }

            NewClusterDivider.ApplyWallSegments();

            ClusterManager.ReleaseNewClustersDivider();

            CancelDividing();
        }

        public void UnselectWallSection()
        {
            SelectedWallSection.Clear();
            MarkToRecalculateTilesForWallGroups();
        }

        /// <summary>
        /// The per-frame entry point, which does nothing while the cluster view is hidden. The
        /// cursor tile and highlight are refreshed before input is read, so clicks act on this
        /// frame's highlight. The state is captured before the joining step because that step can
        /// change it.
        /// </summary>
        public void OnUpdate()
        {
            if (!ClustersFilter.Value.IsActiveView())
            {
                return;
            }

            UpdateCurrentTileUnderCursor();
            UpdateBasicInput();

            EditingState currentState = CurrentEditingState;

            if (currentState == EditingState.None || currentState == EditingState.Joining)
            {
                if (!UpdateJoiningClusters())
                {
                    // When the joining step did not handle the frame, a pending redraw is still
                    // flushed so highlight changes show.
                    TryRecalculateTilesForWallGroupsIfNeeded();
                }
            }
            // The divider step needs the state to be None or Dividing both at frame start and
            // after the joining step, so a frame that had a wall selection at its start skips it.
            // UpdateEditingNewClusterDivider itself returns early unless dividing.
            if (CurrentEditingState == EditingState.None || CurrentEditingState == EditingState.Dividing)
            {
                if (currentState == EditingState.None || currentState == EditingState.Dividing)
                {
                    UpdateEditingNewClusterDivider();
                }
            }
        }

        private void UpdateBasicInput()
        {
            if (InputManager.IsMouseRightButton)
            {
                if (InputManager.MouseAxisExceedsInteractionThreshold)
                {
                    CanCancelByMouse = false;
                }
            }
            else if (!InputManager.IsMouseRightButtonUp)
            {
                CanCancelByMouse = true;
            }

            // A plain left press or release without Ctrl clears the selection, unless a selection
            // was made on the previous pass. The guard is then lowered for the next frame.
            if (!UpdateWithSelection && !InputManager.IsLeftControl)
            {
                if (InputManager.IsMouseLeftButtonDown || InputManager.IsMouseLeftButtonUp)
                {
                    UnselectWallSection();
                }
            }
            UpdateWithSelection = false;

            {
                // Outside dividing, a left release or a submit turns the current highlight into
                // the selection. This runs after the clear above, so a click both drops the old
                // selection and selects what is under the cursor.
                if (CurrentEditingState == EditingState.None || CurrentEditingState == EditingState.Joining)
                {
                    if (InputManager.IsMouseLeftButtonUp || InputManager.IsSubmit)
                    {
                        if (!HighlightedWallSection.IsNullOrEmpty())
                        {
                            SelectCurrentHighlightedWallSection();
                        }
                    }
                }
            }

            // Delete is re-armed only once the key is no longer reported, so holding it removes
            // one selection or one divider point.
            if (!InputManager.IsDelete)
            {
                JustDeletePressed = false;
            }
        }

        /// <summary>
        /// Delete or the gamepad special action removes the selection once per press. While the
        /// press is held, it keeps returning true without doing anything more.
        /// </summary>
        private bool UpdateJoiningInput()
        {
            if (InputManager.IsDelete || InputManager.IsGamepadSpecialAction)
            {
                if (JustDeletePressed)
                {
                    return true;
                }

                JustDeletePressed = true;
                return TryRemoveSelectedWallSection();
            }
            return false;
        }

        /// <summary>
        /// Disposes every selected wall, then clears both the selection and the highlight. It
        /// returns true only when something was removed.
        /// </summary>
        private bool TryRemoveSelectedWallSection()
        {
            if (!SelectedWallSection.IsNullOrEmpty())
            {
                foreach (var wall in SelectedWallSection)
                {
                    wall.Dispose();
                }

                SelectedWallSection.Clear();
                UnhighlightWallSection();
                MarkToRecalculateTilesForWallGroups();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each cancel press steps back once. With no points the controller leaves dividing, with
        /// more than one point the last one is dropped, and with exactly one the divider is cleared
        /// but dividing stays active. The recalculation runs at once instead of waiting for the
        /// dirty flag. JustCanceled makes a held cancel count only once.
        /// </summary>
        private bool UpdateDividingInput()
        {
            if (InputManager.IsCancelDown || (CanCancelByMouse && InputManager.IsMouseRightButtonUp))
            {
                if (!JustCanceled)
                {
                    JustCanceled = true;

                    if (NewClusterDivider.DividingTiles.Count <= 0)
                    {
                        CancelDividing();
                        return true;
                    }

                    if (NewClusterDivider.DividingTiles.Count > 1)
                    {
                        NewClusterDivider.RemoveLastDividingPoint();
                        TryRecalculateTilesForWallGroups();
                        return true;
                    }

                    NewClusterDivider.Clear();
                    TryRecalculateTilesForWallGroups();
                    return true;
                }
            }
            else
            {
                JustCanceled = false;
            }
            return false;
        }

        /// <summary>
        /// Returns true when it handled this frame, which flushes any pending redraw. It returns
        /// false when not joining, when the view is hidden, or when nothing was deleted and no tile
        /// is under the cursor. A cancel press, or a right release that did not end a drag, clears
        /// the selection.
        /// </summary>
        private bool UpdateJoiningClusters()
        {
            if (CurrentEditingState != EditingState.Joining)
            {
                return false;
            }

            if (!ClustersFilter.Value.IsActiveView())
            {
                UnhighlightWallSection();
                UnselectWallSection();
                return false;
            }

            if (InputManager.IsCancel || (CanCancelByMouse && InputManager.IsMouseRightButtonUp))
            {
                if (!JustCanceled)
                {
                    JustCanceled = true;

                    if (IsWallSectionSelected)
                    {
                        UnselectWallSection();
                        return true;
                    }
                }
            }
            else
            {
                JustCanceled = false;
            }

            // Deletion is tried first. A frame with no deletion and no tile under the cursor is
            // left to OnUpdate's own flush.
            if (!UpdateJoiningInput() && CurrentTileUnderCursor == null)
            {
                return false;
            }

            TryRecalculateTilesForWallGroupsIfNeeded();
            return true;
        }

        /// <summary>
        /// Order matters. Cancel input is checked before anything else, and the proposed point is
        /// refreshed before clicks are handled, so a click adds the point computed this frame. The
        /// wall groups are recalculated before TryApplyNewClusterDivider, so the finish check reads
        /// the state after the latest change.
        /// </summary>
        private void UpdateEditingNewClusterDivider()
        {
            if (CurrentEditingState != EditingState.Dividing)
            {
                return;
            }

            if (!ClustersFilter.Value.IsActiveView())
            {
                CancelDividing();
                return;
            }

            if (UpdateDividingInput())
            {
                return;
            }

            if (CurrentTileUnderCursor == null)
            {
                return;
            }

            UpdateProposeForDividerPoint();
            CheckShouldMarkToRecalculateTilesForWallGroups(CurrentTileUnderCursor, PreviousProposeForDividerPoint);

            HandleDividingInteraction();

            TryRecalculateTilesForWallGroupsIfNeeded();
            TryApplyNewClusterDivider();
        }

        /// <summary>
        /// The tile is looked up at the cursor moved back by HalfTileOffset. This is the same
        /// offset added to tile centers when point markers are drawn. Returns whether a tile was
        /// found.
        /// </summary>
        private bool UpdateCurrentTileUnderCursor()
        {
            CurrentCursorGroundPos = TerrainGridSelectionController.GetCursorGroundPosition();
            CurrentCursorGroundPosWithOffset = CurrentCursorGroundPos - HalfTileOffset;

            CurrentTileUnderCursor = TerrainGridController.GetTileAtPos(CurrentCursorGroundPosWithOffset);

            {
                PrevTileUnderCursor = CurrentTileUnderCursor;
            }

            TryHighlightWallSectionUnderCursor();

            return CurrentTileUnderCursor != null;
        }

        /// <summary>
        /// Clears the highlight and rebuilds it each call, and does nothing more unless the
        /// selection controller allows highlighting and no divider is being built. If the selection
        /// controller has a highlighted transform with no view base, the wall whose world-view
        /// visual is that transform or its parent is used. With no highlighted transform, the
        /// nearest wall to the cursor is used instead.
        /// </summary>
        private void TryHighlightWallSectionUnderCursor()
        {
            UnhighlightWallSection();

            if (!TerrainGridSelectionController.CanHighlightOrSelectSomething())
            {
                return;
            }

            if (CurrentEditingState == EditingState.None || CurrentEditingState == EditingState.Joining)
            {
                if (TerrainGridSelectionController.CurrentHighlightedTransform)
                {
                    if (!TerrainGridSelectionController.CurrentHighlightedViewBase)
                    {
                        foreach (var pair in WorldViewController.Value.ClusterWallToVisualWallBetweenTilesObjects)
                        {
                            if (pair.Value.VisualObject.transform == TerrainGridSelectionController.CurrentHighlightedTransform || pair.Value.VisualObject.transform == TerrainGridSelectionController.CurrentHighlightedTransform.parent)
                            {
                                HighlightWallSectionAroundWall(pair.Key);
                                return;
                            }
                        }
                    }
                }
                else if (CurrentTileUnderCursor != null)
                {
                    // Candidates are the walls on the cursor tile and its four orthogonal
                    // neighbors.
                    HashSet<PC.PCClusterWall> wallsAroundCurrentTile = new HashSet<PC.PCClusterWall>();
                    foreach (var neighborTile in CurrentTileUnderCursor.GetNeighborTiles
                                                 (
                                                     (0, 0),
                                                     (-1, 0),
                                                     (1, 0),
                                                     (0, -1),
                                                     (0, 1)
                                                 ))
                    {
                        if (neighborTile != null)
                        {
                            wallsAroundCurrentTile.AddRange(neighborTile.ClusterWalls);
                        }
                    }

                    if (!wallsAroundCurrentTile.IsNullOrEmpty())
                    {
                        float minDistance = float.MaxValue;
                        PC.PCClusterWall closestWall = null;

                        foreach (var wall in wallsAroundCurrentTile)
                        {
                            var distance = (CurrentCursorGroundPos - wall.CenterPosition).magnitude;

                            // Walls farther than half a tile from the cursor are ignored. With
                            // UnitsPerTile 1, a wall center 0.4 away qualifies and one 0.6 away
                            // does not.
                            if (distance > TerrainGridManager.UnitsPerTile * 0.5f)
                            {
                                continue;
                            }

                            if (closestWall == null || distance < minDistance)
                            {
                                closestWall = wall;
                                minDistance = distance;
                            }
                        }

                        if (closestWall)
                        {
                            HighlightWallSectionAroundWall(closestWall);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The pipeline for choosing the next point. The previous choice is saved, the nearest
        /// usable cluster edge tile is found and kept as ClusterEdgePoint, and the result is then
        /// moved off structure footprints and snapped toward a nearby boundary tile.
        /// </summary>
        private void UpdateProposeForDividerPoint()
        {
            PreviousProposeForDividerPoint = ProposeForDividerPoint;

            var lastTile = NewClusterDivider.DividingTiles.LastOrDefault();
            ClusterEdgePoint = ProposeForDividerPoint = GetClosestClusterEdgeTile(CurrentTileUnderCursor, lastTile);

            FixProposeForDividerPointByStructureExistance();
            FixProposeForDividerPointByNeighbor(CurrentTileUnderCursor, CurrentCursorGroundPosWithOffset);
        }

        /// <summary>
        /// Chooses the tile a new divider point should use. Before the first point, a tile with a
        /// platform tile in its 2x2 block (itself, right, top, top-right) is used as is. After the
        /// first point, a tile on an available region is used as is when it lies in a cluster, or
        /// when the last point's surroundings give no single cluster to aim for. Otherwise the
        /// nearest edge tile is used, searched within the found cluster or, if there is none,
        /// across all clusters.
        /// </summary>
        private PCTerrainGridTile GetClosestClusterEdgeTile(PCTerrainGridTile forTile, PCTerrainGridTile lastAddedTile)
        {
            PCTerrainGridTile result = null;

            if (lastAddedTile == null)
            {
                foreach (var tile in forTile.GetNeighborTiles((0, 0), (1, 0), (0, 1), (1, 1)))
                {
                    if (tile != null && tile.IsPlatformTile(false, false))
                    {
                        return forTile;
                    }
                }
            }

            PC.PCCluster cluster = ClusterManager.GetClusterWithTileInRange(forTile);

            if (lastAddedTile != null && ClusterManager.IsTileOnAvailableRegion(forTile))
            {
                if (cluster == null)
                {
                    cluster = ClusterManager.GetClusterWithTileInRange(lastAddedTile);

                    if (cluster == null)
                    {
                        // The last point's 2x2 block is checked. If every neighbor on an available
                        // region shares one region id, the cluster of the first such tile is
                        // tried. Mixed regions, or none at all, make the cursor tile the result.
                        PCTerrainGridTile[] regionNeighbors = lastAddedTile.GetNeighborTiles((0, 0), (1, 0), (0, 1), (1, 1)).Where(t => t != null && ClusterManager.IsTileOnAvailableRegion(t)).ToArray();
                        if (regionNeighbors.Length > 0 && regionNeighbors.All(r => r.RegionAvailabilityID == regionNeighbors[0].RegionAvailabilityID))
                        {
                            cluster = ClusterManager.GetClusterWithTileInRange(regionNeighbors[0]);
                            if (cluster == null)
                            {
                                result = forTile;
                            }
                        }
                        else
                        {
                            result = forTile;
                        }
                    }
                }
                else
                {
                    result = forTile;
                }
            }

            if (result == null)
            {
                List<PC.PCCluster> smallClustersSearchList = new List<PC.PCCluster>();
                if (cluster == null)
                {
                    smallClustersSearchList.AddRange(ClusterManager.GetClusters());
                }
                else
                {
                    smallClustersSearchList.Add(cluster);
                }

                float minDistance = float.MaxValue;
                // The cursor tile stays the answer when the searched clusters have no edge tiles.
                // The distance is the integer squared distance on logistic positions. For example,
                // from (5,5), edge tile (5,8) gives 9 and (7,6) gives 5, so (7,6) wins.
                result = forTile;
                Vector2Int forTilePos = forTile.GetLogisticPosition();

                foreach (var searchCluster in smallClustersSearchList)
                {
                    foreach (var tile in searchCluster.EdgeTiles)
                    {
                        var distanceVec = tile.GetLogisticPosition() - forTilePos;
                        var distance = distanceVec.sqrMagnitude;
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            result = tile;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// If the proposed tile lies inside a structure's footprint, it is replaced with the
        /// nearest tile on the ring around that footprint. The replacement must share the proposed
        /// tile's cluster and region and must not itself be blocked by a structure. If no ring tile
        /// qualifies, the proposal is left unchanged.
        /// </summary>
        private void FixProposeForDividerPointByStructureExistance()
        {
            if (ProposeForDividerPoint == null)
            {
                return;
            }

            // This may be null, which turns off the cluster requirement in the ring test. A
            // negative region id likewise turns off the region test.
            PC.PCCluster requiredCluster = ClusterManager.GetClusterWithTileInRange(ProposeForDividerPoint); 
            int requiredRegionId = ProposeForDividerPoint.RegionAvailabilityID;

            PC.PCStructureInstance structureToCheck;
            bool Test_IsTileEligibleToCheck(PCTerrainGridTile tile)
            {
                return IsTileEligibleToCheck(tile, out _, requiredCluster, requiredRegionId);
            }

            // With a null cluster and -1, only the structure test can fail, so structureToCheck is
            // always set inside this branch.
            if (!IsTileEligibleToCheck(ProposeForDividerPoint, out structureToCheck, null, -1))
            {
                List<PCTerrainGridTile> listOfTiles = new List<PCTerrainGridTile>();

                PCTerrainGridTile tile = null;
                // The ring is the row at TopRight y and the row below BottomLeft y, for x from
                // BottomLeft x - 1 through TopRight x. For a footprint with BottomLeft (10,10) and
                // TopRight (12,12), this is rows y=12 and y=9 for x from 9 to 12.
                for (int x = structureToCheck.BottomLeftTile.GlobalIndex_X - 1; x <= structureToCheck.TopRightTile.GlobalIndex_X; x++)
                {
                    if (TerrainGridController.TryGetTile(x, structureToCheck.TopRightTile.GlobalIndex_Y, ref tile))
                    {
                        if (Test_IsTileEligibleToCheck(tile))
                        {
                            listOfTiles.Add(tile);
                        }
                    }
                    if (TerrainGridController.TryGetTile(x, structureToCheck.BottomLeftTile.GlobalIndex_Y - 1, ref tile))
                    {
                        if (Test_IsTileEligibleToCheck(tile))
                        {
                            listOfTiles.Add(tile);
                        }
                    }
                }
                // The columns at BottomLeft x - 1 and at TopRight x, for y from BottomLeft y to
                // TopRight y - 1. The corners are already covered by the two rows. In the (10,10)
                // to (12,12) example, this is x=9 and x=12 for y of 10 and 11.
                for (int y = structureToCheck.BottomLeftTile.GlobalIndex_Y; y <= structureToCheck.TopRightTile.GlobalIndex_Y - 1; y++)
                {
                    if (TerrainGridController.TryGetTile(structureToCheck.BottomLeftTile.GlobalIndex_X - 1, y, ref tile))
                    {
                        if (Test_IsTileEligibleToCheck(tile))
                        {
                            listOfTiles.Add(tile);
                        }
                    }
                    if (TerrainGridController.TryGetTile(structureToCheck.TopRightTile.GlobalIndex_X, y, ref tile))
                    {
                        if (Test_IsTileEligibleToCheck(tile))
                        {
                            listOfTiles.Add(tile);
                        }
                    }
                }

                if (listOfTiles.Count > 0)
                {
                    Vector2Int logisticPos = ProposeForDividerPoint.GetLogisticPosition();
                    // Sorted by squared logistic distance to the blocked proposal, so the nearest
                    // ring tile comes first.
                    listOfTiles.Sort((a, b) =>
                    {
                        Vector2Int diffA = a.GetLogisticPosition() - logisticPos;
                        int distanceOfA = diffA.sqrMagnitude;
                        Vector2Int diffB = b.GetLogisticPosition() - logisticPos;
                        int distanceOfB = diffB.sqrMagnitude;
                        return distanceOfA.CompareTo(distanceOfB);
                    });
                    ProposeForDividerPoint = listOfTiles[0];
                }

            }
        }

        /// <summary>
        /// Snaps the proposal to a nearby tile that lies on a cluster or region boundary.
        /// Candidates are the proposal itself if a right or top neighbor is in a different cluster
        /// or region, and its left, bottom and bottom-left neighbors if they differ from it. Before
        /// the first point, the tiles on both sides of every existing divider wall are candidates
        /// as well. The candidate nearest the cursor in the x-z plane is then taken under the
        /// conditions in FillProposedPointNeighborIfNeeded.
        /// </summary>
        private void FixProposeForDividerPointByNeighbor(PCTerrainGridTile currentTileUnderCursor, Vector3 cursorGroundPos)
        {
            if (ProposeForDividerPoint == null)
            {
                return;
            }

            HashSet<PCTerrainGridTile> listOfClosestDifferentRegionTiles = new HashSet<PCTerrainGridTile>();

            void FillIfNoDividerPoints()
            {
                if (NewClusterDivider.DividingTiles.Count > 0)
                {
                    return;
                }

                HashSet<PC.PCClusterWall> otherWalls = new HashSet<PC.PCClusterWall>();
                foreach (var divider in ClusterManager.GetState().ClustersDividers)
                {
                    foreach (var wall in divider.WallSegments)
                    {
                        otherWalls.Add(wall);
                    }
                }

                foreach (var wall in otherWalls)
                {
                    listOfClosestDifferentRegionTiles.Add(wall.LeftOrBottomTile);

                    // A horizontal wall lies between LeftOrBottomTile and the tile below it. A
                    // vertical wall lies between LeftOrBottomTile and the tile to its left.
                    if (wall.IsHorizontal())
                    {
                        PCTerrainGridTile bottomNeighbor = TerrainGridController.GetBottomNeighborTile(wall.LeftOrBottomTile);
                        if (bottomNeighbor != null)
                        {
                            listOfClosestDifferentRegionTiles.Add(bottomNeighbor);
                        }
                    }
                    else
                    {
                        PCTerrainGridTile leftNeighbor = TerrainGridController.GetLeftNeighborTile(wall.LeftOrBottomTile);
                        if (leftNeighbor != null)
                        {
                            listOfClosestDifferentRegionTiles.Add(leftNeighbor);
                        }
                    }
                }
            }
            FillIfNoDividerPoints();

            void AddIfDifferent(PCTerrainGridTile tileToAdd, PCTerrainGridTile anotherTile)
            {
                if (tileToAdd != null && anotherTile != null && !ClusterManager.AreTilesInSameClusterOrRegion(tileToAdd, anotherTile))
                {
                    listOfClosestDifferentRegionTiles.Add(tileToAdd);
                }
            }

            {
                PCTerrainGridTile proposeForDividerPoint = ProposeForDividerPoint;

                PCTerrainGridTile[] topAndRightNeighborTile = proposeForDividerPoint.GetNeighborTiles((1, 0), (0, 1));
                topAndRightNeighborTile.ForEach(t => AddIfDifferent(proposeForDividerPoint, t));

                PCTerrainGridTile[] bottomLeftAndBottomLeftNeighborTiles = proposeForDividerPoint.GetNeighborTiles((-1, 0), (0, -1), (-1, -1));
                bottomLeftAndBottomLeftNeighborTiles.ForEach(t => AddIfDifferent(t, proposeForDividerPoint));
            }

            void FillProposedPointNeighborIfNeeded()
            {
                if (listOfClosestDifferentRegionTiles.Count > 0)
                {
                    List<PCTerrainGridTile> list = listOfClosestDifferentRegionTiles.ToList();

                    int OrderByClosestToCursor(PCTerrainGridTile a, PCTerrainGridTile b)
                    {
                        Vector2 aDist = new Vector2(a.CenterPosition.x - cursorGroundPos.x, a.CenterPosition.z - cursorGroundPos.z);
                        float aDistSqr = aDist.sqrMagnitude;

                        Vector2 bDist = new Vector2(b.CenterPosition.x - cursorGroundPos.x, b.CenterPosition.z - cursorGroundPos.z);
                        float bDistSqr = bDist.sqrMagnitude;

                        return aDistSqr.CompareTo(bDistSqr);
                    }

                    list.Sort(OrderByClosestToCursor);

                    PCTerrainGridTile newProposedPoint = list[0];

                    // The nearest candidate always wins before the first point is placed, and also
                    // when the cursor tile and the proposal are in different clusters or regions.
                    if (NewClusterDivider.DividingTiles.Count <= 0)
                    {
                        ProposeForDividerPoint = newProposedPoint;
                        return;
                    }

                    if (!ClusterManager.AreTilesInSameClusterOrRegion(currentTileUnderCursor, ProposeForDividerPoint))
                    {
                        ProposeForDividerPoint = newProposedPoint;
                        return;
                    }

                    // Otherwise it wins only when it is within half a tile of the cursor on both
                    // axes. With HalfTileOffset.x 0.5, offsets of 0.3 and 0.4 snap, while 0.3 and
                    // 0.6 do not.
                    if (Mathf.Max(Mathf.Abs(newProposedPoint.CenterPosition.x - cursorGroundPos.x), Mathf.Abs(newProposedPoint.CenterPosition.z - cursorGroundPos.z)) < HalfTileOffset.x)
                    {
                        ProposeForDividerPoint = newProposedPoint;
                        return;
                    }
                }
            }
            FillProposedPointNeighborIfNeeded();
        }

        /// <summary>
        /// Marks a redraw when the tile under the cursor or the proposed point has changed.
        /// </summary>
        private void CheckShouldMarkToRecalculateTilesForWallGroups(PCTerrainGridTile currentTileUnderCursor, PCTerrainGridTile prevProposeForDividerPoint)
        {
            if (PrevTileUnderCursor != currentTileUnderCursor || prevProposeForDividerPoint != ProposeForDividerPoint)
            {
                MarkToRecalculateTilesForWallGroups();
            }
        }

        /// <summary>
        /// A left release or submit tries to add the proposed point. Delete removes the last point
        /// once per press and never the first one.
        /// </summary>
        private bool HandleDividingInteraction()
        {
            if (InputManager.IsMouseLeftButtonUp || InputManager.IsSubmit)
            {
                return TryAddProposedDividingPoint();
            }

            if (InputManager.IsDelete)
            {
                if (JustDeletePressed)
                {
                    return true;
                }

                JustDeletePressed = true;
                return TryRemoveLastWithoutFirstDividingPoint();
            }

            return false;
        }

        /// <summary>
        /// Refused when the divider reports that no end tile can be added, or when the proposal is
        /// already one of its points. A pending recalculation runs first and the check is repeated,
        /// because the first check may be based on last frame's proposal. Returns true once the add
        /// was attempted, whether or not TryAddDividingPoint accepted the tile; only an accepted
        /// tile marks a redraw.
        /// </summary>
        private bool TryAddProposedDividingPoint()
        {
            if (!NewClusterDivider.CanAddProposedEndTile)
            {
                return false;
            }

            if (NewClusterDivider.DividingTiles.Contains(ProposeForDividerPoint))
            {
                return false;
            }

            if (DoRecalculateTilesForWallGroups)
            {
                TryRecalculateTilesForWallGroups();

                if (!NewClusterDivider.CanAddProposedEndTile)
                {
                    return false;
                }
            }

            if (NewClusterDivider.TryAddDividingPoint(ProposeForDividerPoint))
            {
                MarkToRecalculateTilesForWallGroups();
            }
            return true;
        }

        /// <summary>
        /// With one point or none this returns false, so the first point can only be removed by
        /// cancel.
        /// </summary>
        private bool TryRemoveLastWithoutFirstDividingPoint()
        {
            if (NewClusterDivider.DividingTiles.Count <= 1)
            {
                return false;
            }

            if (!NewClusterDivider.RemoveLastDividingPoint())
            {
                return false;
            }

            MarkToRecalculateTilesForWallGroups();
            return true;
        }

        private void MarkToRecalculateTilesForWallGroups()
        {
            DoRecalculateTilesForWallGroups = true;
        }

        /// <summary>
        /// Lazy form, which recalculates at most once per raised flag.
        /// </summary>
        private void TryRecalculateTilesForWallGroupsIfNeeded()
        {
            if (!DoRecalculateTilesForWallGroups)
            {
                return;
            }

            DoRecalculateTilesForWallGroups = false;
            TryRecalculateTilesForWallGroups();
        }

        /// <summary>
        /// Always clears the flag, so a later lazy call does not repeat the work. The divider
        /// recalculates only while dividing and when it allows it, but the visuals are rebuilt
        /// every time.
        /// </summary>
        private void TryRecalculateTilesForWallGroups()
        {
            DoRecalculateTilesForWallGroups = false;
            if (CurrentEditingState == EditingState.Dividing && NewClusterDivider.CanRecalculateTilesForWallGroups())
            {
                NewClusterDivider.RecalculateTilesForWallGroups(ProposeForDividerPoint, ClusterEdgePoint);
            }

            RecreateVisuals();
        }

        /// <summary>
        /// Finishes the divider only when it can take its end tile and reports that a region end
        /// was reached. The trigger is a submit, or a left release within DoubleClickDelay of the
        /// selection controller's last left click, measured in unscaled time. JustSubmited blocks a
        /// repeat while the trigger holds and is cleared on any frame that does not meet all these
        /// conditions.
        /// </summary>
        private void TryApplyNewClusterDivider()
        {
            if (CurrentEditingState != EditingState.Dividing)
            {
                return;
            }

            if (NewClusterDivider.CanAddProposedEndTile)
            {
                if (NewClusterDivider.ShouldBeFinishedBecauseEndOfRegion)
                {
                    if (InputManager.IsSubmit || (InputManager.IsMouseLeftButtonUp && Time.unscaledTime - TerrainGridSelectionController.LastLeftMouseClickTimeStamp <= TerrainGridSelectionController.DoubleClickDelay))
                    {
                        if (!JustSubmited)
                        {
                            JustSubmited = true;
                            ApplyNewClusterDivider();
                        }
                        return;
                    }
                }
            }
            JustSubmited = false;
        }

        private void OnDestroy()
        {
            if (InputManager != null)
            {
                InputManager.UICancelButtonDown -= CancelFlagMode;
            }
        }

        /// <summary>
        /// Takes down every preview and rebuilds it from the current state. While dividing, the
        /// pending walls are drawn in the negative material when no end tile can be added, positive
        /// when the region end is reached, and neutral otherwise. The point markers are drawn too,
        /// and the method returns before the highlight. While joining, the selection is drawn in
        /// the remove material before the highlight. Because CreateVisualWall skips walls already
        /// shown, a wall both selected and highlighted keeps the remove material.
        /// </summary>
        private void RecreateVisuals()
        {
            RemoveVisuals();

            Material material = ClusterManager.BuildingWallNeutralMaterial;

            if (CurrentEditingState == EditingState.Dividing)
            {
                if (!NewClusterDivider.CanAddProposedEndTile)
                {
                    material = ClusterManager.BuildingWallNegativeMaterial;
                }
                else if (NewClusterDivider.ShouldBeFinishedBecauseEndOfRegion)
                {
                    material = ClusterManager.BuildingWallPositiveMaterial;
                }

                RecreateVisualWalls(material, NewClusterDivider.WallBetweenTwoTilesList, true);
                RecreateVisualPoints(NewClusterDivider.DividingTiles, ProposeForDividerPoint);
                return;
            }
            else if (CurrentEditingState == EditingState.Joining)
            {
                material = ClusterManager.BuildingWallToRemoveMaterial;

                List<PC.WallBetweenTwoTilesStruct> wallBetweenTwoTilesList = SelectedWallSection.Select(w => w.OppositeTiles).ToList();
                RecreateVisualWalls(material, wallBetweenTwoTilesList, false);
            }

            if (HighlightedWallSection.Count > 0)
            {
                material = ClusterManager.BuildingWallNegativeMaterial;

                List<PC.WallBetweenTwoTilesStruct> wallBetweenTwoTilesList = HighlightedWallSection.Select(w => w.OppositeTiles).ToList();
                RecreateVisualWalls(material, wallBetweenTwoTilesList, false);
            }
        }

        /// <summary>
        /// With ignoreExisting, walls that already have a ClusterWallHandle are not drawn, so only
        /// walls the divider still has to place get a preview.
        /// </summary>
        private void RecreateVisualWalls(Material material, List<PC.WallBetweenTwoTilesStruct> wallBetweenTwoTilesList, bool ignoreExisting)
        {
            if (wallBetweenTwoTilesList.Count > 0)
            {
                foreach (var wall in wallBetweenTwoTilesList)
                {
                    if (ignoreExisting && wall.ClusterWallHandle != null)
                    {
                        continue;
                    }
                    CreateVisualWall(wall, material);
                }
            }
        }

        /// <summary>
        /// One marker goes at each placed point and one at the proposal, each at the tile center
        /// plus HalfTileOffset.
        /// </summary>
        private void RecreateVisualPoints(List<PCTerrainGridTile> tiles, PCTerrainGridTile singleTile)
        {
            foreach (var tile in tiles)
            {
                Vector3 center = tile.CenterPosition + HalfTileOffset;
                TryCreateVisualPoint(center);
            }

            if (singleTile != null)
            {
                Vector3 center = singleTile.CenterPosition + HalfTileOffset;
                TryCreateVisualPoint(center);
            }
        }

        /// <summary>
        /// One preview per wall struct. A pooled object is reused when available; otherwise a new
        /// one is made from the wall prefab. The height is raised to at least the shallow water
        /// level, and vertical walls are turned 90 degrees.
        /// </summary>
        private void CreateVisualWall(PC.WallBetweenTwoTilesStruct wall, Material material)
        {
            if (WallBetweenTwoTilesStructToVisualObjects.ContainsKey(wall))
            {
                return;
            }

            VisualObjectData visualData = null;

            if (VisualWallObjectsPool.Count > 0)
            {
                visualData = VisualWallObjectsPool[0];
                VisualWallObjectsPool.RemoveAt(0);
            }

            if (visualData == null)
            {
                visualData = CreateVisualObjectData(ClusterManager.VisualWallBetweenTilesPrefab);
            }

            Vector3 centerPosition = wall.CenterPosition;

            if (centerPosition.y < TerrainGridManager.WaterManager.ShallowWaterLevel)
            {
                centerPosition.y = TerrainGridManager.WaterManager.ShallowWaterLevel;
            }

            SetupVisualObject(visualData, centerPosition, wall.IsVertical() ? 1 : 0, material);

            WallBetweenTwoTilesStructToVisualObjects.Add(wall, visualData);
        }

        /// <summary>
        /// The height is sampled from the terrain and raised to at least the shallow water level
        /// before the duplicate check. Two points dedupe only when these final positions are
        /// exactly equal.
        /// </summary>
        private void TryCreateVisualPoint(Vector3 centerPosition)
        {
            centerPosition.y = TerrainGridController.GetTerrainHeightAtPosition(centerPosition, false);

            if (centerPosition.y < TerrainGridManager.WaterManager.ShallowWaterLevel)
            {
                centerPosition.y = TerrainGridManager.WaterManager.ShallowWaterLevel;
            }

            if (!PointToVisualObjects.ContainsKey(centerPosition))
            {
                CreateVisualPoint(centerPosition);
            }
        }

        private void CreateVisualPoint(Vector3 centerPosition)
        {
            if (PointToVisualObjects.ContainsKey(centerPosition))
            {
                return;
            }

            VisualObjectData visualData = null;

            if (VisualPointObjectsPool.Count > 0)
            {
                visualData = VisualPointObjectsPool[0];
                VisualPointObjectsPool.RemoveAt(0);
            }

            if (visualData == null)
            {
                visualData = CreateVisualObjectData(ClusterManager.VisualWallPointPrefab);
            }

            SetupVisualObject(visualData, centerPosition, 0, ClusterManager.BuildingWallPointMaterial);

            PointToVisualObjects.Add(centerPosition, visualData);
        }

        /// <summary>
        /// Instantiated under this transform. Renderers are cached, including inactive ones.
        /// Colliders are disabled so the previews take no part in physics queries.
        /// </summary>
        private VisualObjectData CreateVisualObjectData(GameObject prefab)
        {
            VisualObjectData visualData = new VisualObjectData
            {
                GameObject = Instantiate(prefab, transform)
            };
            visualData.Renderers = visualData.GameObject.GetComponentsInChildren<Renderer>(true).ToList();
            visualData.GameObject.GetComponentsInChildren<Collider>().ForEach(c => c.enabled = false);
            return visualData;
        }

        /// <summary>
        /// rotationIndex is multiplied by 90 to give degrees about the y axis. The scale is set
        /// just above one. Every cached renderer is moved to layer 9 and given the material through
        /// the selection controller.
        /// </summary>
        private void SetupVisualObject(VisualObjectData visualData, Vector3 centerPosition, int rotationIndex, Material material)
        {
            visualData.GameObject.SetParent(transform);
            visualData.GameObject.transform.position = centerPosition;
            visualData.GameObject.transform.rotation =  Quaternion.Euler(0.0f, rotationIndex * 90, 0.0f);
            visualData.GameObject.transform.localScale = Vector3.one * 1.01f;
            
            foreach (Renderer renderer in visualData.Renderers)
            {
                renderer.gameObject.layer = 9;
                TerrainGridSelectionController.UpdateSharedMaterialsInRenderer(renderer, material);
            }

            visualData.GameObject.TrySetActive(true);
        }

        private void RemoveVisuals()
        {
            RemoveVisualWalls();
            RemoveVisualPoints();
        }

        private void RemoveVisualWalls()
        {
            // Iterates a copy of the keys because RemoveVisualWall removes entries from this
            // dictionary.
            foreach (PC.WallBetweenTwoTilesStruct wall in WallBetweenTwoTilesStructToVisualObjects.Keys.ToList())
            {
                RemoveVisualWall(wall);
            }
        }

        private void RemoveVisualWall(PC.WallBetweenTwoTilesStruct wall)
        {
            if (!WallBetweenTwoTilesStructToVisualObjects.TryGetValue(wall, out VisualObjectData visualData))
            {
                return;
            }

            WallBetweenTwoTilesStructToVisualObjects.Remove(wall);

            ReturnVisualWallToPool(visualData);
        }

        /// <summary>
        /// The object is deactivated, parented back here, and appended to the pool. Reuse takes
        /// from the front, so objects cycle in order.
        /// </summary>
        private void ReturnVisualWallToPool(VisualObjectData visualData)
        {
            visualData.GameObject.SetActive(false);
            visualData.GameObject.transform.SetParent(transform);
            VisualWallObjectsPool.Add(visualData);
        }

        private void RemoveVisualPoints()
        {
            // A copy of the keys again, since RemoveVisualPoint mutates the dictionary.
            foreach (Vector3 point in PointToVisualObjects.Keys.ToList())
            {
                RemoveVisualPoint(point);
            }
        }

        private void RemoveVisualPoint(Vector3 point)
        {
            if (!PointToVisualObjects.TryGetValue(point, out VisualObjectData visualData))
            {
                return;
            }

            PointToVisualObjects.Remove(point);

            ReturnVisualPointToPool(visualData);
        }

        private void ReturnVisualPointToPool(VisualObjectData visualData)
        {
            visualData.GameObject.SetActive(false);
            visualData.GameObject.transform.SetParent(transform);
            VisualPointObjectsPool.Add(visualData);
        }

        /// <summary>
        /// Rejects a tile outside the required region or cluster; a negative id or a null cluster
        /// skips that test. A tile holding a structure is also rejected unless it lies on the
        /// structure's TopRight row or column, since the x and y tests are strict less-than. The
        /// out value starts as null and is filled by TryGetStructure when the structure test is
        /// reached.
        /// </summary>
        private static bool IsTileEligibleToCheck(PCTerrainGridTile tile, out PC.PCStructureInstance neighborStructureToCheck, PC.PCCluster requiredCluster, int requiredRegionAvailabilityId)
        {
            neighborStructureToCheck = null;

            if (requiredRegionAvailabilityId >= 0 && tile.RegionAvailabilityID != requiredRegionAvailabilityId)
            {
                return false;
            }

            if (requiredCluster != null && !requiredCluster.IsInRange(tile))
            {
                return false;
            }

            if (tile.TryGetStructure(out neighborStructureToCheck) && tile.GlobalIndex_X < neighborStructureToCheck.TopRightTile.GlobalIndex_X && tile.GlobalIndex_Y < neighborStructureToCheck.TopRightTile.GlobalIndex_Y)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A pooled preview instance with its renderers cached once, so material changes need no
        /// further component lookups.
        /// </summary>
        public class VisualObjectData
        {
            public GameObject GameObject;
            public List<Renderer> Renderers;
        }
    }
}
