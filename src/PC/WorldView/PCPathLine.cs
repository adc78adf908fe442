/*
 * Draws a tile path as a LineRenderer polyline, raised above water or bridge height and optionally
 * shifted sideways, and, for a Traveled line, trimmed to where a moving capsule currently is.
 * Initialize and Show take a path, state and reference data, then SetLine computes a point per
 * tile into PathPoints and copies the full result into PathPointsCache. When a capsule matching
 * the reference command is found, its position events re-clamp the line, rebuilding the prefix
 * from the cache and placing only the final point at the capsule. Visibility changes on the
 * parent's logistic path only set RefreshNeeded and notify the controller, so that Refresh can
 * later re-run Initialize on the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using PC.TerrainGrid;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace PC.WorldView
{
    public class PCPathLine : SerializedMonoBehaviour
    {
        /// <summary>
        /// Keys into PathLineMaterials; only Traveled lets the line be clamped to a capsule.
        /// </summary>
        public enum EPathLineState
        {
            Idle,
            Active,
            Inactive,
            Traveled
        }

        [Inject]
        private PCTerrainGridController TerrainGridController;

        [Inject]
        private PCDefaults Defaults;

        [Inject]
        private PCLogisticManager LogisticManager;

        /// <summary>
        /// Needs an entry for every state that is used, because RefreshMaterial reads it with the
        /// indexer, which throws KeyNotFoundException for a missing key.
        /// </summary>
        [SerializeField]
        public Dictionary<EPathLineState, PCPathLineMaterialData> PathLineMaterials = new();

        [SerializeField]
        private LineRenderer LineRenderer;

        /// <summary>
        /// Added to every computed point after multiplying by UnitsPerTile, so it is in tile units.
        /// </summary>
        [SerializeField]
        private Vector3 PositionsOffset;
        
        /// <summary>
        /// When non-zero, each point is shifted horizontally, perpendicular to the path;
        /// TryClampLineToCapsulePosition also uses it as a distance threshold.
        /// </summary>
        [SerializeField]
        private float SideOffset;

        public PCPathLinesController.PathLineSet ParentPathLineSet;

        public event Action<PCPathLine> EventPathLineRemoved;
        
        private List<PCTerrainGridTile> CurrentPath = new();
        private bool Disposed;
        private bool RefreshNeeded;
        
        PCPathLinesController.PathLineReferenceData ReferenceData;
        private AStarCapsule RelatedCapsule;
        
        /// <summary>
        /// Working buffer sized to the path length; a clamped draw overwrites its leading entries,
        /// so the untouched full result lives in PathPointsCache.
        /// </summary>
        private Vector3[] PathPoints;
        private Vector3[] PathPointsCache;
        /// <summary>
        /// Point count of the last full, unclamped computation; it equals the path length.
        /// </summary>
        private int CalculatedNotClampedPositionsCount;
        private (int index, Vector3 pos)? LastModifiedIndex;

        private int PathCost;

        public bool NeedToRefresh()
        {
            return RefreshNeeded;
        }

        public EPathLineState State { get; private set; }

        /// <summary>
        /// The old visibility subscription is removed before the parent is replaced, so the handler
        /// never stays bound to a previous set; after a quit the fields are still updated but
        /// nothing is bound or drawn.
        /// </summary>
        public void Initialize(List<PCTerrainGridTile> path, PCPathLinesController.PathLineSet parent, EPathLineState state, PCPathLinesController.PathLineReferenceData referenceData, int pathCost)
        {
            State = state;
            UnbindFromTileVisibilityChangeEvent();
            // Reference equality: the cache is reused only when the same list instance is passed
            // again, as Refresh does.
            var isTheSame = CurrentPath == path;
            CurrentPath = path;
            ParentPathLineSet = parent;
            ReferenceData = referenceData;
            PathCost = pathCost;

            if (PCGameController.wasApplicationQuit)
            {
                return;
            }
            BindToTileVisibilityChangeEvent();

            SetLine(isTheSame);
            RefreshMaterial(State);
        }

        /// <summary>
        /// A path counts as long only when its cost is strictly above the threshold, e.g. a
        /// threshold of 50 gives cost 50 the normal material and cost 51 the long one, and each
        /// such call notifies the logistic state again.
        /// </summary>
        private void RefreshMaterial(EPathLineState state)
        {
            var materialData = this.PathLineMaterials[state];
            bool longPath = PathCost > Defaults.Data.LongPathThreshold;
            
            if (longPath)
            {
                LogisticManager.GetState().NotifyLongPathDetected();
            }

            LineRenderer.sharedMaterial =
                longPath ? materialData.LongPathRuntimeMaterial : materialData.RuntimeMaterial;
        }

        public void Refresh()
        {
            Initialize(CurrentPath, ParentPathLineSet, State, ReferenceData, PathCost);
            RefreshNeeded = false;
        }

        /// <summary>
        /// An empty path clears the renderer and cache and drops the capsule; otherwise points are
        /// recomputed unless the cache may be used and exists, and the full line is drawn only when
        /// clamping does not apply.
        /// </summary>
        private void SetLine(bool tryUseCache = false)
        {
            if (CurrentPath.Count > 0)
            {
                BindCapsule();
                
                if (!tryUseCache || PathPointsCache == null)
                {
                    PathPointsCache = null;

                    PathPoints = new Vector3[CurrentPath.Count];
                    // Passing the last index with no capsule position computes every tile, so the
                    // count comes out as CurrentPath.Count.
                    CalculatePositions(CurrentPath.Count - 1, null, 1.0f, out CalculatedNotClampedPositionsCount);

                    // Saving the returned PathPoints to cache
                    PathPointsCache = PathPoints.ToArray();

                    LastModifiedIndex = null;
                }
                
                if (!TryClampLineToCapsulePosition())
                {
                    LineRenderer.positionCount = CalculatedNotClampedPositionsCount;
                    LineRenderer.SetPositions(PathPoints);
                }
            }
            else
            {
                LineRenderer.positionCount = 0;
                PathPointsCache = null;
                UnbindCapsule();
            }

            RefreshNeeded = false;
        }

        /// <summary>
        /// Takes the first capsule whose command equals the reference command; any failure to find
        /// one leaves the line with no capsule.
        /// </summary>
        private void BindCapsule()
        {
            if (ReferenceData == null)
            {
                UnbindCapsule();
                return;
            }
            
            var capsule = AStarCapsule.AStarCapsules.FirstOrDefault(c => c.GetCommand() == ReferenceData.Command);
            if (capsule == null)
            {
                UnbindCapsule();
                return;
            }

            // The same capsule is already subscribed, so nothing is re-bound.
            if (RelatedCapsule == capsule)
            {
                return;
            }
            UnbindCapsule();
            
            RelatedCapsule = capsule;
            if (RelatedCapsule)
            {
                // Removing before adding keeps the handler from being subscribed twice.
                RelatedCapsule.EventPositionChanged -= ClampLineToCapsulePosition;
                RelatedCapsule.EventPositionChanged += ClampLineToCapsulePosition;
            }
        }

        /// <summary>
        /// Fills PathPoints from index 0 up to lastIndexToCheck and reports how many were written,
        /// e.g. a 5-tile path with lastIndexToCheck 2 writes slots 0 to 2 and returns 3. With a
        /// capsule position the final slot takes that position; with a cache every earlier slot is
        /// copied from it unchanged.
        /// </summary>
        private void CalculatePositions(int lastIndexToCheck, Vector3? lastPosition, float deltaBetweenTiles, out int positionsCount)
        {
            // Previous point for direction math starts at the first tile, kept no lower than
            // shallow water.
            Vector3 lastPos = CurrentPath[0].CenterPosition;
            if (lastPos.y < TerrainGridController.WaterManager.ShallowWaterLevel)
            {
                lastPos.y = TerrainGridController.WaterManager.ShallowWaterLevel;
            }

            int i;
            bool isSideOffset = SideOffset != 0.0f;
            PCTerrainGridTile tile = null;
            Vector3 pPos = Vector3.zero;

            #region Reusable functionality
            
            // Lifts pPos to shallow water level, plus bridge height when the current tile's
            // structure connects regions; it reads the tile and pPos captured from the loop.
            void FixHeight()
            {
                var waterLevel = TerrainGridController.WaterManager.ShallowWaterLevel;
                if (tile != null && tile.TryGetStructure(out var structure) &&
                    structure.IsOrWillBeRegionsConnector())
                {
                    waterLevel += TerrainGridController.TerrainGridManager.BridgeHeightAboveWater;
                }

                if (pPos.y < waterLevel)
                {
                    pPos.y = waterLevel;
                }
            }
            
            #endregion

            for (i = 0; i < CurrentPath.Count; i++)
            {
                if (i > lastIndexToCheck)
                {
                    break;
                }

                var lastPathIndex = (i == lastIndexToCheck);
                // The capsule position replaces the tile centre here, and the tile under it is
                // looked up so the bridge height check still works.
                if (lastPathIndex && lastPosition != null)
                {
                    pPos = lastPosition.Value;
                    tile = TerrainGridController.GetTileAtPos(pPos);
                }
                else
                {
                    // Cached positions
                    if (PathPointsCache != null)
                    {
                        pPos = PathPointsCache[i];
                        if (lastPosition != null && i == lastIndexToCheck - 1)
                        {
                            FixHeight();
                            
                            lastPos = pPos;
                        }

                        PathPoints[i] = pPos;

                        continue;
                    }
                    // Non-optimized mode
                    else
                    {
                        tile = CurrentPath[i];
                        pPos = tile.CenterPosition;
                    }
                }

                var lineDrawOffset = Vector3.zero;
                // The offset is perpendicular to the segment toward the next tile, from a cross
                // product with down: a segment heading +z gives an offset toward +x. The last tile
                // has no next one, so the previous segment is extended by its own length.
                if (isSideOffset)
                {
                    var nextPosition = lastPos;
                    var nextTileIndex = i + 1;
                    if (nextTileIndex < CurrentPath.Count)
                    {
                        nextPosition = CurrentPath[nextTileIndex].CenterPosition;
                    }
                    else
                    {
                        nextPosition = pPos + (pPos - lastPos);
                    }

                    var lineDirection = (nextPosition - pPos);
                    lineDirection = Vector3.Cross(lineDirection.normalized, Vector3.down);
                    var crossVector = lineDirection.normalized;
                    lineDrawOffset = SideOffset * crossVector;

                    // At interior corners the offset is replaced using the point returned by
                    // Math3d.LinePlaneIntersection for the previous segment's offset line and a
                    // plane through this segment's offset point; if that call returns false the
                    // plain perpendicular offset is kept.
                    if (i > 0 && !lastPathIndex)
                    {
                        lineDirection = pPos - lastPos;
                        var lastLine = lineDirection.normalized;
                        lineDirection = Vector3.Cross(lastLine, Vector3.down);
                        var lastCross = lineDirection.normalized;
                        var lastLineDrawOffset = SideOffset * lastCross;
                        Vector3 lcp = new Vector3();
                        if (Math3d.LinePlaneIntersection(ref lcp, lastPos + lastLineDrawOffset, lastLine, -crossVector, pPos + lineDrawOffset))
                        {
                            lineDrawOffset = lcp - pPos;
                        }
                    }

                    // Only the horizontal part of the side offset is kept; height comes from
                    // FixHeight and PositionsOffset.
                    lineDrawOffset.y = 0;
                }
                FixHeight();
                var position = pPos + (PositionsOffset + lineDrawOffset) * TerrainGridController.UnitsPerTile;

                PathPoints[i] = position;
               
                // The unshifted point is kept for the next segment's direction.
                lastPos = pPos;
            }

            positionsCount = i;
        }

        private void UnbindCapsule()
        {
            if (RelatedCapsule)
            {
                RelatedCapsule.EventPositionChanged -= ClampLineToCapsulePosition;
            }

            RelatedCapsule = null;
        }

        private void ClampLineToCapsulePosition()
        {
            TryClampLineToCapsulePosition();
        }

        /// <summary>
        /// Applies only to a Traveled line with a live capsule and command, and returns false
        /// otherwise so the caller draws the full path. The end point comes from the capsule's tile
        /// centre, falls back to its position without offset, and is dropped if both are near zero.
        /// </summary>
        private bool TryClampLineToCapsulePosition()
        {
            if (!RelatedCapsule ||  ReferenceData == null || ReferenceData.Command == null || State != EPathLineState.Traveled)
            {
                return false;
            }

            var lastEnteredTile = ReferenceData.Command.PositionManager.LastEnteredTile;
            float lastPosModifier = 1.0f;
            Vector3? lastPos = RelatedCapsule.CurrentPathTileCenterPosition;
            if (lastPos.Value.IsAlmostZero())
            {
                // For the beginning of the movement
                lastPos = RelatedCapsule.PositionWithoutOffset;
            }

            if (lastPos.Value.IsAlmostZero())
            {
                lastPos = null;
            }
            
            var index = 0;
            // Without a valid next-tile index, the last entered tile's index is used, or 0 if it
            // is not on the path so the line never disappears. That index advances by one when the
            // capsule is nearer the next tile than the entered tile is and farther than SideOffset
            // from the entered tile.
            if (RelatedCapsule.NextPathTileIndex >= 0 && RelatedCapsule.NextPathTileIndex < CurrentPath.Count)
            {
                index = RelatedCapsule.NextPathTileIndex;
            }
            else
            {
                index = CurrentPath.IndexOf(lastEnteredTile);
                if (index == -1 && CurrentPath.Count > 0)
                {
                    // if there is no other references, at least a reference to the first one will be provided; this prevents a complete line removal
                    index = 0;
                }

                var tempIndex = index + 1;
                if (tempIndex < CurrentPath.Count && lastPos != null)
                {
                    var tempTile = CurrentPath[tempIndex];
                    if ((tempTile.CenterPosition - lastEnteredTile.CenterPosition).sqrMagnitude >
                        (tempTile.CenterPosition - lastPos.Value).sqrMagnitude &&
                        Vector3.Distance(lastPos.Value, lastEnteredTile.CenterPosition) > SideOffset)
                    {
                        index = tempIndex;
                    }
                }
            }

            // If the capsule is farther from the target tile than that tile is from the previous
            // one, e.g. 1.5 away on a path with tiles 1 apart, its position is ignored and the
            // line ends at cached tile points.
            if (lastPos != null && index > 0)
            {
                if ((lastPos.Value - CurrentPath[index].CenterPosition).sqrMagnitude >
                    (CurrentPath[index].CenterPosition - CurrentPath[index - 1].CenterPosition).sqrMagnitude)
                {
                    lastPos = null;
                    lastPosModifier = 0.0f;
                }
            }

            CalculatePositions(index, lastPos, lastPosModifier, out var pathCount);

            LineRenderer.positionCount = pathCount;
            LineRenderer.SetPositions(PathPoints);

            return true;
        }

        /// <summary>
        /// Skips unbinding during reload or quit and outside play mode.
        /// </summary>
        private void OnDestroy()
        {
            if (PCGameController.gameReloadingOrQuitting)
            {
                return;
            }
            if (!Application.isPlaying)
            {
                return;
            }

            UnbindFromTileVisibilityChangeEvent();
            UnbindCapsule();
        }

        private void UnbindFromTileVisibilityChangeEvent()
        {
            if (ParentPathLineSet != null && ParentPathLineSet.LogisticPath)
            {
                ParentPathLineSet.LogisticPath.UnnotifyOnTileVisibilityChange(OnTileVisibilityChanged);
            }
        }

        private void BindToTileVisibilityChangeEvent()
        {
            if (ParentPathLineSet != null && ParentPathLineSet.LogisticPath)
            {
                ParentPathLineSet.LogisticPath.NotifyOnTileVisibilityChange(OnTileVisibilityChanged);
            }
        }

        /// <summary>
        /// Does not redraw here; it only flags the line and lets the controller batch the refresh.
        /// </summary>
        private void OnTileVisibilityChanged()
        {
            if (Disposed)
            {
                return;
            }

            if (ParentPathLineSet == null)
            {
                return;
            }

            RefreshNeeded = true;
            ParentPathLineSet.PathLinesController.NotifyIsSomePathlineToRefresh();
        }

        /// <summary>
        /// The Disposed flag makes repeat calls do nothing and stops later visibility callbacks;
        /// listeners are told before the GameObject is destroyed.
        /// </summary>
        public void DestroyPathLine()
        {
            if (Disposed)
            {
                return;
            }
            
            Disposed = true;
            RefreshNeeded = false;
            EventPathLineRemoved?.Invoke(this);

            Destroy(gameObject);
        }

        /// <summary>
        /// Calls SetLine without cache use, so every point is recomputed for the new state.
        /// </summary>
        public void Show(EPathLineState state, PCPathLinesController.PathLineReferenceData referenceData)
        {
            State = state;
            ReferenceData = referenceData;
            SetLine();
            RefreshMaterial(state);
            gameObject.TrySetActive(true);
            RefreshNeeded = false;
        }

        /// <summary>
        /// Clears the pending refresh only when the object was actually active.
        /// </summary>
        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.TrySetActive(false);
                RefreshNeeded = false;
            }
        }
    }
}
