/*
 * Samples ground points along the capsule's path segments with physics raycasts, then uses them
 * each update to place the parent capsule's visual target and decide whether it is climbing.
 * RecalculateInterpolatedPoints builds one list for the segment from the current to the next path
 * tile and one for the segment after it, each from CalculateInterpolatedPoints. UpdatePositions
 * then maps a 0..1 progress value onto the current list, borrowing the first point of the next
 * list at the end. Path tiles, indices, time and water levels are all read through ParentCapsule,
 * so Initialize must run before any other call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VM;

namespace PC.TerrainGrid
{
    [Serializable]
    public class AStartCapsuleClimbing
    {
        /// <summary>
        /// One sampled point. HandGrabPosition stays zero when no grab hit is found, and
        /// CheckShouldFinishClimb reads a near-zero value as "no grab".
        /// </summary>
        [Serializable]
        public class InterpolatedPointData
        {
            public Vector3 Position = Vector3.zero;
            public Vector3 Normal = Vector3.up;
            public bool ShouldClimb;
            public bool ShouldBeOnLadder;
            public bool FoundByRaycast;
            public bool RaycastIgnored;
            public Vector3 HandGrabPosition = Vector3.zero;
        }

        private Vector3 GroundNormal = Vector3.up;
        private Vector3 PathNormal = Vector3.up;
        private Vector3 PathHitPoint = Vector3.zero;
        /// <summary>
        /// Normal interpolated between the two points that bracket the current progress. It is
        /// public so the capsule can read it after UpdatePositions.
        /// </summary>
        public Vector3 PathHitNormal = Vector3.up;

        /// <summary>
        /// Every forwarding property below dereferences this, so it is null-unsafe until Initialize
        /// assigns it.
        /// </summary>
        public AStarCapsule ParentCapsule;

        public Vector3 TargetVisualPosition { get { return ParentCapsule.TargetVisualPosition; } }

        private float CapsuleHeight { get { return ParentCapsule.CapsuleHeight; } }

        /// <summary>
        /// Holds the previous update's IsClimbing, copied before IsClimbing is reset.
        /// </summary>
        public bool WasClimbing;
        public bool IsClimbing;
        public bool ShouldFinishClimbing;
        protected bool IsClimbingRaycastHitActive;
        public bool IsGoingDown;

        /// <summary>
        /// Reset to 0.2 on every update that climbs, otherwise drained by the tick delta and
        /// clamped at zero.
        /// </summary>
        public float ClimbingCooldown;

        protected PCTerrainGridController TerrainGridController { get { return ParentCapsule.TerrainGridController; } }
        protected ITimeManager TimeManager { get { return ParentCapsule.TimeManager; } }


        private PCTerrainGridTile NextVisualTravelTile { get { return ParentCapsule.NextVisualTravelTile; } }
        private PCTerrainGridTile CurrentVisualTravelTile { get { return ParentCapsule.CurrentVisualTravelTile; } }
        private List<PCTerrainGridTile> PathGridTiles { get { return ParentCapsule.PathGridTiles; } }
        private int CurrentPathTileIndex { get { return ParentCapsule.CurrentPathTileIndex; } }
        private int NextPathTileIndex { get { return ParentCapsule.NextPathTileIndex; } }
        private Vector3 PreviousPathTileCenterPosition { get { return ParentCapsule.PreviousPathTileCenterPosition; } }
        private Vector3 NextPathTileCenterPosition { get { return ParentCapsule.NextPathTileCenterPosition; } }

        /// <summary>
        /// Scratch buffer refilled by every CalculateInterpolatedPoints call. Results are handed
        /// out as ToList copies, so Current and Next never share this list.
        /// </summary>
        protected List<InterpolatedPointData> _TempInterpolatedPoints = new List<InterpolatedPointData>();
        protected List<InterpolatedPointData> CurrentInterpolatedPoints = new List<InterpolatedPointData>();
        protected List<InterpolatedPointData> NextInterpolatedPoints = new List<InterpolatedPointData>();
        protected SerializableDictionary<InterpolatedPointData, List<InterpolatedPointData>> GizmosInterpolatedPointsDictionary = new SerializableDictionary<InterpolatedPointData, List<InterpolatedPointData>>();

        /// <summary>
        /// Clears the cached point lists, so UpdatePositions does nothing point-based until
        /// RecalculateInterpolatedPoints runs.
        /// </summary>
        public void Initialize(AStarCapsule parentCapsule)
        {
            ParentCapsule = parentCapsule;

            GizmosInterpolatedPointsDictionary.Clear();

            CurrentInterpolatedPoints.Clear();
            NextInterpolatedPoints.Clear();
        }

        /// <summary>
        /// deltaBetweenTiles is the progress across the current segment, clamped to 0..1. With 8
        /// points and delta 0.5, indexFloat is 3.5, so points 3 and 4 are blended at t 0.5. With
        /// delta 1, index is 7 and index 8 is out of range, so NextInterpolatedPoints[0] is used.
        /// If that list is empty, no target position is written this update.
        /// </summary>
        public void UpdatePositions(float deltaBetweenTiles)
        {
            WasClimbing = IsClimbing;

            IsClimbing = false;
            GroundNormal = CurrentVisualTravelTile != null ? CurrentVisualTravelTile.GroundNormalVector : Vector3.up;

            Vector3 prevToNextVector = ParentCapsule.PrevToNextVector;
            // On a ladder the horizontal components shrink to 1%, so any height change dominates
            // the forward direction.
            if (ParentCapsule.IsOnLadder)
            {
                prevToNextVector.x *= 0.01f;
                prevToNextVector.z *= 0.01f;
            }
            Vector3 pathForwardVector = prevToNextVector.normalized;

            // The two cross products give a vector perpendicular to forward in its vertical plane.
            // For forward (1,0,0), right is (0,0,1), up is (0,-1,0), and the negation gives
            // (0,1,0).
            Vector3 pathRightVector = Vector3.Cross(pathForwardVector, Vector3.up);
            Vector3 pathUpVector = Vector3.Cross(pathForwardVector, pathRightVector);
            PathNormal = -pathUpVector.normalized;

            IsGoingDown = false;
            ShouldFinishClimbing = false;

            IsClimbingRaycastHitActive = false;
            // With a vehicle active or no points, all flags stay false and only the cooldown logic
            // below runs.
            if (!ParentCapsule.IsVehicleActive && !CurrentInterpolatedPoints.IsNullOrEmpty())
            {
                float indexFloat = Mathf.Clamp01(deltaBetweenTiles) * (CurrentInterpolatedPoints.Count - 1);
                int index = Mathf.FloorToInt(indexFloat);
                int nextIndex = index + 1;

                InterpolatedPointData interpolatedPoint1 = CurrentInterpolatedPoints[index];
                InterpolatedPointData interpolatedPoint2 = null;
                if (nextIndex < CurrentInterpolatedPoints.Count)
                {
                    interpolatedPoint2 = CurrentInterpolatedPoints[nextIndex];
                }
                else if (!NextInterpolatedPoints.IsNullOrEmpty())
                {
                    interpolatedPoint2 = NextInterpolatedPoints[0];
                }

                if (interpolatedPoint2 != null)
                {
                    float t = (indexFloat - index);

                    IsGoingDown = interpolatedPoint2.Position.y < interpolatedPoint1.Position.y;

                    PathHitPoint = Vector3.Lerp(interpolatedPoint1.Position, interpolatedPoint2.Position, t);
                    PathHitNormal = Vector3.Slerp(interpolatedPoint1.Normal, interpolatedPoint2.Normal, t);

                    // Points below deep water are ignored: the target position keeps its old value
                    // and IsClimbing stays false.
                    if (PathHitPoint.y > TerrainGridController.WaterManager.DeepWaterLevel)
                    {
                        ParentCapsule.TargetVisualPosition = PathHitPoint;                        
                        if (interpolatedPoint2.ShouldClimb)
                        {
                            IsClimbing = true;
                        }
                        else
                        {
                            // When the upcoming point is not a climb point, climbing continues
                            // only through the first tenth of the gap after a climb point.
                            IsClimbing = t < 0.1f ? interpolatedPoint1.ShouldClimb : interpolatedPoint2.ShouldClimb;
                        }
                    
                        // Only checked while rising from a climb point. The look-ahead at indices
                        // 2 to 4 can cross into NextInterpolatedPoints, and a missing point counts
                        // as a finish.
                        if (!IsGoingDown && interpolatedPoint1.ShouldClimb)
                        {
                            if (!interpolatedPoint2.ShouldClimb || CheckShouldFinishClimbAtIndex(index + 2) || CheckShouldFinishClimbAtIndex(index + 3) || CheckShouldFinishClimbAtIndex(index + 4))
                            {
                                ShouldFinishClimbing = true;
                            }
                        }

                        if (IsClimbing)
                        {
                            // Tells the capsule whether the climb surface under the first point
                            // came from an actual raycast hit rather than a fallback.
                            IsClimbingRaycastHitActive = interpolatedPoint1.FoundByRaycast;
                        }
                    }
                }
            }

            // Runs on every path, including when the point-based block was skipped.
            CheckShouldClimbingNow();
        }

        /// <summary>
        /// When not climbing, IsGoingDown is overwritten from the tile centres, replacing the
        /// point-based value from UpdatePositions.
        /// </summary>
        public void CheckShouldClimbingNow()
        {
            if (IsClimbing)
            {
                ClimbingCooldown = 0.2f;
            }
            else
            {
                IsGoingDown = NextPathTileCenterPosition.y < PreviousPathTileCenterPosition.y;

                ClimbingCooldown -= TimeManager.TickDeltaTime;
                if (ClimbingCooldown < 0)
                {
                    ClimbingCooldown = 0;
                }
            }
        }

        /// <summary>
        /// Current must be computed before Next, because both calls refill the same scratch buffer
        /// and each result is copied before the next call.
        /// </summary>
        public void RecalculateInterpolatedPoints()
        {
            RecalculateCurrentInterpolatedPoints();
            RecalculateNextInterpolatedPoints();
        }

        /// <summary>
        /// If the indices are invalid or no points are produced, the list stays as the empty
        /// cleared list.
        /// </summary>
        private void RecalculateCurrentInterpolatedPoints()
        {
            CurrentInterpolatedPoints.Clear();

            GizmosInterpolatedPointsDictionary.Clear();

            List<InterpolatedPointData> tempInterpolatedPoints;
            InterpolatedPointData pointData;
            CalculateInterpolatedPoints(CurrentPathTileIndex, NextPathTileIndex, out tempInterpolatedPoints, out pointData);
            if (tempInterpolatedPoints != null)
            {
                CurrentInterpolatedPoints = tempInterpolatedPoints;
            }
        }

        /// <summary>
        /// At the last segment of the path there is no following segment. The list stays empty, and
        /// UpdatePositions cannot bridge past the last current point.
        /// </summary>
        private void RecalculateNextInterpolatedPoints()
        {
            NextInterpolatedPoints.Clear();

            int nextPathTileIndex = NextPathTileIndex + 1;
            if (nextPathTileIndex >= PathGridTiles.Count)
            {
                return;
            }

            List<InterpolatedPointData> tempInterpolatedPoints;
            InterpolatedPointData pointData;
            CalculateInterpolatedPoints(NextPathTileIndex, nextPathTileIndex, out tempInterpolatedPoints, out pointData);
            if (tempInterpolatedPoints != null)
            {
                NextInterpolatedPoints = tempInterpolatedPoints;
            }
        }

        /// <summary>
        /// Builds the points for the segment from pathPositionIndex to nextPathPositionIndex. The
        /// steps are: lerp positions, raycast for ground, ease unhit heights, smooth normals, flag
        /// climbing, remove single-point flag flips, then look for hand grabs. pointData receives
        /// the first point.
        /// </summary>
        private void CalculateInterpolatedPoints(int pathPositionIndex, int nextPathPositionIndex, out List<InterpolatedPointData> interpolatedPoints, out InterpolatedPointData pointData)
        {
            pointData = new InterpolatedPointData();
            interpolatedPoints = null;

            _TempInterpolatedPoints.Clear();

            int pathTilesCount = PathGridTiles.Count;
            // For out-of-range indices, interpolatedPoints stays null and pointData is a fresh
            // default.
            if (pathPositionIndex < 0 || nextPathPositionIndex < 0 || pathPositionIndex >= pathTilesCount || nextPathPositionIndex >= pathTilesCount)
            {
                return;
            }

            PCTerrainGridController terrainGridController = TerrainGridController;
            int unitsPerTile = terrainGridController.UnitsPerTile;
            float deepWaterLevel = terrainGridController.WaterManager.DeepWaterLevel;
            float shallowWaterLevel = terrainGridController.WaterManager.ShallowWaterLevel;

            // Points below a tenth of a tile above shallow water never climb. Positions below the
            // midpoint of deep and shallow water are lifted to that midpoint, and ground hits
            // below it are rejected.
            float minShouldClimbWaterLevel = shallowWaterLevel + 0.1f * unitsPerTile;
            float minimumStandWaterLevel = 0.5f * (deepWaterLevel + shallowWaterLevel);


            // The neighbouring tiles only feed the normal blending at the segment ends. A missing
            // neighbour falls back to the segment endpoint.
            PCTerrainGridTile prevTile = pathPositionIndex - 1 >= 0 ? PathGridTiles[pathPositionIndex - 1] : null;
            PCTerrainGridTile startTile = PathGridTiles[pathPositionIndex];
            PCTerrainGridTile nextTile = PathGridTiles[nextPathPositionIndex];
            PCTerrainGridTile nextNextTile = nextPathPositionIndex + 1 < pathTilesCount ? PathGridTiles[nextPathPositionIndex + 1] : null;
            Vector3 startPosition = startTile.CenterPosition;
            Vector3 endPosition = nextTile.CenterPosition;
            Vector3 prevEndPosition = prevTile != null ? prevTile.CenterPosition : startPosition;
            Vector3 nextEndPosition = nextNextTile != null ? nextNextTile.CenterPosition : endPosition;

            bool isMovingTroughLadder = PCTerrainGridTile.IsLadderBetweenTiles(startTile, nextTile);

            int subdivisions = 8;
            // Height change measured in tiles.
            float heightDifference = Mathf.Abs(endPosition.y - startPosition.y) / unitsPerTile;

            int raycastMask = terrainGridController.TerrainGridManager.CitizenClimbAndWalkGroundMask.value;

            if (isMovingTroughLadder)
            {
                raycastMask = terrainGridController.TerrainGridManager.CitizenLadderClimbGroundMask.value;

                // The sample count scales with ladder height. A 2-tile rise gives 16 samples,
                // while 0.6 rounds to 1 and keeps 8.
                if (heightDifference > 0.501f)
                {
                    subdivisions *= Mathf.RoundToInt(heightDifference);
                }

                // Both ends move horizontally to 45% and 55% along the segment and keep their
                // heights, so the ladder climb rises almost vertically within the middle tenth of
                // the span.
                Vector3 ladderPosition = Vector3.Lerp(startPosition, endPosition, 0.45f);
                Vector3 ladderEndPosition = Vector3.Lerp(startPosition, endPosition, 0.55f);
                startPosition.x = ladderPosition.x;
                startPosition.z = ladderPosition.z;
                endPosition.x = ladderEndPosition.x;
                endPosition.z = ladderEndPosition.z;
            }

            RayCastLocalVariables rayCastLocalVariables = new RayCastLocalVariables
            {
                raycastMask = raycastMask,
                minShouldClimbWaterLevel = minShouldClimbWaterLevel,
                startTile = startTile
            };

            // For ordinary paths, the end normals blend halfway with the neighbouring segments to
            // round corners. On ladders the 0.99 and 0.01 weights keep almost only the ladder
            // segment's own normal.
            Vector3 prevPathNormal = prevTile != null ? CalculatePathNormalFromTwoPoints(prevEndPosition, startPosition) : Vector3.up;
            Vector3 currentPathNormal = CalculatePathNormalFromTwoPoints(startPosition, endPosition);
            Vector3 nextPathNormal = nextNextTile != null ? CalculatePathNormalFromTwoPoints(endPosition, nextEndPosition) : Vector3.up;

            prevPathNormal = Vector3.Slerp(prevPathNormal, currentPathNormal, isMovingTroughLadder ? 0.99f : 0.5f);
            nextPathNormal = Vector3.Slerp(currentPathNormal, nextPathNormal, isMovingTroughLadder ? 0.01f : 0.5f);

            Vector3 startPosNormal = startTile.GroundNormalVector;
            Vector3 averageGroundNormal = (startTile.GroundNormalVector + nextTile.GroundNormalVector) * 0.5f;

            // This reads the y of the unnormalized average ground normal. At 0.9 or above the
            // segment counts as flat: one sample is taken and no raycasts are made.
            bool shouldCheckSlope = Vector3.Dot(Vector3.up, averageGroundNormal) < 0.9f;
            if (!shouldCheckSlope)
            {
                subdivisions = 1;
            }

            List<InterpolatedPointData> tempPointsData = new List<InterpolatedPointData>();
            InterpolatedPointData prevPoint = null;
            // This is the index of the last sample. With a single sample, t is 0.
            int subdivisionsWithouLast = subdivisions - 1;
            for (int i = 0; i < subdivisions; i++)
            {
                float t = subdivisionsWithouLast > 0 ? (float)i / subdivisionsWithouLast : 0f;

                // On ladders the second and second-to-last samples sit 0.1 tile from the ends, and
                // the rest are spread evenly. With 8 samples and a 1-tile rise, t is 0.1 and 0.9
                // at i 1 and 6, and 0.2 to 0.8 between. The t values of -0.2 and 1.2 at i 0 and 7
                // are clamped to the endpoints by Lerp and Slerp.
                if (isMovingTroughLadder)
                {
                    if (i == 1)
                    {
                        t = 0.1f / heightDifference;
                    }
                    else if (i == subdivisionsWithouLast - 1)
                    {
                        t = 1f - 0.1f / heightDifference;
                    }
                    else
                    {
                        t = (i - 1f) / (subdivisionsWithouLast - 2f);
                    }
                }

                Vector3 position = Vector3.Lerp(startPosition, endPosition, t);

                Vector3 pathNormal = Vector3.Slerp(prevPathNormal, nextPathNormal, t);

                Vector3 groundHitPosition = position;
                if (groundHitPosition.y < minimumStandWaterLevel)
                {
                    groundHitPosition.y = minimumStandWaterLevel;
                }
                Vector3 pathNormalToUse = Vector3.up;

                InterpolatedPointData interpolatedPointData = new InterpolatedPointData
                {
                    ShouldBeOnLadder = isMovingTroughLadder,
                    RaycastIgnored = !shouldCheckSlope
                };

                // Rays start 2, 1, then 0.5 tiles out along the path normal, and the first success
                // wins. Its hit stays in rayCastLocalVariables.hitResult. A hit below the standing
                // water level leaves the point with an up normal and FoundByRaycast false.
                if (shouldCheckSlope
                    && (Raycast(position, pathNormal, unitsPerTile * 2, true, ref rayCastLocalVariables) 
                    || Raycast(position, pathNormal, unitsPerTile * 1, true, ref rayCastLocalVariables) 
                    || Raycast(position, pathNormal, unitsPerTile * 0.5f, true, ref rayCastLocalVariables)))
                {
                    if (rayCastLocalVariables.hitResult.point.y > minimumStandWaterLevel)
                    {
                        pathNormalToUse = rayCastLocalVariables.hitResult.normal;
                        groundHitPosition = rayCastLocalVariables.hitResult.point;
                        interpolatedPointData.FoundByRaycast = true;
                    }
                }
                else
                {
                    // Without a usable ray, the normal carries over from the previous sample
                    // (startPosNormal advances each iteration), or is up when the point is at or
                    // under water.
                    if (groundHitPosition.y > minimumStandWaterLevel)
                    {
                        pathNormalToUse = startPosNormal;
                    }
                }

                // The first and last samples blend halfway toward their tile's ground normal, so
                // consecutive segments meet on the tile surface.
                if (i == 0)
                {
                    pathNormalToUse = Vector3.Slerp(pathNormalToUse, startTile.GroundNormalVector, 0.5f);
                }
                else if (i == subdivisionsWithouLast)
                {
                    pathNormalToUse = Vector3.Slerp(pathNormalToUse, nextTile.GroundNormalVector, 0.5f);
                }

                interpolatedPointData.Position = groundHitPosition;
                interpolatedPointData.Normal = pathNormalToUse;

                _TempInterpolatedPoints.Add(interpolatedPointData);

                // Unhit points queue up until a hit arrives. Their heights then ease toward the
                // hit height by the average of t and t squared. With three queued points, they
                // move 0.156, 0.375 and 0.656 of the way. These are the same objects held in the
                // scratch buffer, so the output changes too.
                if (!interpolatedPointData.FoundByRaycast)
                {
                    tempPointsData.Add(interpolatedPointData);
                }
                else
                {
                    int tempPointsDataCount = tempPointsData.Count;
                    if (tempPointsDataCount > 0)
                    {
                        float tempPointsDataIndex = 0;
                        tempPointsData.ForEach(tempPointData =>
                        {
                            tempPointsDataIndex++;

                            float tempT = (float)(tempPointsDataIndex) / (tempPointsDataCount + 1);
                            float tempTt = Mathf.Lerp(tempT, tempT * tempT, 0.5f);
                            float newY = Mathf.Lerp(tempPointData.Position.y, groundHitPosition.y, tempTt);
                            tempPointData.Position = new Vector3(tempPointData.Position.x, newY, tempPointData.Position.z);

                            // Each queued normal is recomputed from whatever point prevPoint
                            // holds, and prevPoint then advances to that queued point. Points
                            // still queued when the loop ends keep their heights.
                            if (prevPoint != tempPointData)
                            {
                                tempPointData.Normal = CalculatePathNormalFromTwoPoints(prevPoint.Position, tempPointData.Position);
                                
                                prevPoint = tempPointData;
                            }
                        });
                        tempPointsData.Clear();
                    }
                }

                prevPoint = interpolatedPointData;
                startPosNormal = pathNormalToUse;
            }

            // Normals are smoothed in place from last to first, so sample i+1 is already smoothed
            // when it feeds sample i. End samples blend with their only neighbour. Ladders skip
            // this step.
            if (!isMovingTroughLadder)
            {
                for (int i = subdivisionsWithouLast; i >= 0; i--)
                {
                    InterpolatedPointData interpolatedPointData = _TempInterpolatedPoints[i];
                    Vector3 tempPathNormal = interpolatedPointData.Normal;
                    if (i > 0 && i < subdivisionsWithouLast)
                    {
                        tempPathNormal = Vector3.Slerp(_TempInterpolatedPoints[i - 1].Normal, _TempInterpolatedPoints[i + 1].Normal, 0.5f);
                    }
                    else if (i > 0)
                    {
                        tempPathNormal = _TempInterpolatedPoints[i - 1].Normal;
                    }
                    else if (i < subdivisionsWithouLast)
                    {
                        tempPathNormal = _TempInterpolatedPoints[i + 1].Normal;
                    }
                    Vector3 newPathNormal = Vector3.Slerp(interpolatedPointData.Normal, tempPathNormal, 0.5f);
                    interpolatedPointData.Normal = newPathNormal;
                }
            }

            // Runs after smoothing, so the slope test sees the smoothed normals.
            foreach (InterpolatedPointData interpolatedPointData in _TempInterpolatedPoints)
            {
                interpolatedPointData.ShouldClimb = CheckShouldClimb(interpolatedPointData, ref rayCastLocalVariables);
            }

            // Removes single-sample flips. In the pattern false, true, false, the middle sample
            // becomes false and takes the average of its neighbours' normals. The loop runs
            // forward in place, so a changed sample is used in the next comparison.
            if (!isMovingTroughLadder)
            {
                for (int i = 1; i < subdivisionsWithouLast; i++)
                {
                    InterpolatedPointData prev = _TempInterpolatedPoints[i - 1];
                    InterpolatedPointData current = _TempInterpolatedPoints[i];
                    InterpolatedPointData next = _TempInterpolatedPoints[i + 1];
                    if (current.ShouldClimb != prev.ShouldClimb && current.ShouldClimb != next.ShouldClimb)
                    {
                        current.Normal = Vector3.Slerp(prev.Normal, next.Normal, 0.5f);
                        current.ShouldClimb = !current.ShouldClimb;
                    }
                }
            }

            // For each climb sample, a hand ray starts 0.3 along the normal and 0.45 capsule
            // heights up the normal's vertical plane, then reaches back toward the surface for up
            // to 0.6 capsule heights.
            foreach (InterpolatedPointData interpolatedPointData in _TempInterpolatedPoints)
            {
                if (interpolatedPointData.ShouldClimb)
                {
                    float forwardPathNormalGrabBoost = 0.3f;
                    float raycastHandMaxDistance = CapsuleHeight * 0.6f;
                    Vector3 intepolatedPointHandBoostedPosition = interpolatedPointData.Position + forwardPathNormalGrabBoost * interpolatedPointData.Normal;

                    Vector3 verticalPathNormal = CalculateCrossUpVector(interpolatedPointData.Normal);

                    Vector3 handRayOriginPosition = intepolatedPointHandBoostedPosition + CapsuleHeight * 0.45f * verticalPathNormal;
                    Vector3 handRayDirection = -Vector3.Slerp(interpolatedPointData.Normal, (handRayOriginPosition - interpolatedPointData.Position).normalized, 0.2f);
                    // A hit counts as a grab only if its surface faces the ray origin and lies
                    // more than 0.05 tile above the sample. The sample's normal is then pulled 70%
                    // toward the hit normal.
                    if (Physics.Raycast(new Ray(handRayOriginPosition, handRayDirection), out rayCastLocalVariables.hitResult, raycastHandMaxDistance, rayCastLocalVariables.raycastMask)
                        && Vector3.Dot(-handRayDirection, rayCastLocalVariables.hitResult.normal) >= 0
                        && rayCastLocalVariables.hitResult.point.y > interpolatedPointData.Position.y + 0.05f * unitsPerTile)
                    {
                        interpolatedPointData.HandGrabPosition = rayCastLocalVariables.hitResult.point;
                        interpolatedPointData.Normal = Vector3.Slerp(interpolatedPointData.Normal, rayCastLocalVariables.hitResult.normal, 0.7f);
                    }
                    else
                    {
                        // A climb sample with no grab and a mostly upward normal loses its climb
                        // flag.
                        if (interpolatedPointData.Normal.y > 0.7f)
                        {
                            interpolatedPointData.ShouldClimb = false;
                        }
                    }
                }
            }

            
            // The returned list is a copy, so the next call's Clear on the scratch buffer leaves
            // it intact.
            if (_TempInterpolatedPoints.Count > 0)
            {
                pointData = _TempInterpolatedPoints[0];
                interpolatedPoints = _TempInterpolatedPoints.ToList();
            }
        }

        /// <summary>
        /// The index counts through Current and then Next as one sequence. With 8 current points,
        /// index 9 reads Next[1]. Any index with no point returns true.
        /// </summary>
        private bool CheckShouldFinishClimbAtIndex(int index)
        {
            if (CurrentInterpolatedPoints.IsNullOrEmpty())
            {
                return true;
            }

            InterpolatedPointData interpolatedPointData = null;
            if (index < CurrentInterpolatedPoints.Count)
            {
                interpolatedPointData = CurrentInterpolatedPoints[index];
            }
            else 
            {
                if (NextInterpolatedPoints.IsNullOrEmpty())
                {
                    return true;
                }

                index -= CurrentInterpolatedPoints.Count;
                if (index >= NextInterpolatedPoints.Count)
                {
                    return true;
                }

                interpolatedPointData = NextInterpolatedPoints[index];
            }

            return CheckShouldFinishClimb(interpolatedPointData);
        }

        /// <summary>
        /// A point finishes a climb when it is not climbable and either has no grab or its grab is
        /// at most a tenth of the capsule height above it.
        /// </summary>
        private bool CheckShouldFinishClimb(InterpolatedPointData interpolatedPointData)
        {
            return !interpolatedPointData.ShouldClimb
                    && ( interpolatedPointData.HandGrabPosition.IsAlmostZero() 
                        || interpolatedPointData.HandGrabPosition.y - interpolatedPointData.Position.y <= CapsuleHeight * 0.1f);
        }

        private static Vector3 CalculatePathNormalFromTwoPoints(Vector3 startPoint, Vector3 endPoint)
        {
            return CalculateCrossUpVector((endPoint - startPoint).normalized);
        }

        /// <summary>
        /// Returns the unit vector perpendicular to forward in its vertical plane, pointing up. A
        /// vertical forward gives a zero cross product and so a zero result.
        /// </summary>
        private static Vector3 CalculateCrossUpVector(Vector3 forwardVector)
        {
            Vector3 crossVector = Vector3.Cross(forwardVector, Vector3.up);
            return -Vector3.Cross(forwardVector, crossVector).normalized;
        }

        /// <summary>
        /// Passed by ref so the caller can read hitResult from the last successful Raycast, and so
        /// the mask, climb water level and start tile travel with it.
        /// </summary>
        struct RayCastLocalVariables
        {
            public RaycastHit hitResult;
            public int raycastMask;
            public float minShouldClimbWaterLevel;
            public PCTerrainGridTile startTile;
        }

        /// <summary>
        /// The ray starts range out along direction and points back, reaching 2.5 range, which is
        /// 1.5 range past the origin. The hit surface must face along direction. With checkInvert,
        /// an outward ray from 0.1 range rejects the result when it hits a different point on a
        /// surface facing against direction. hitResult keeps the first hit either way.
        /// </summary>
        static bool Raycast(Vector3 originPosition, Vector3 direction, float range, bool checkInvert, ref RayCastLocalVariables rayCastLocalVariables)
        {
            if (Physics.Raycast(new Ray(originPosition + range * direction, -direction), out rayCastLocalVariables.hitResult, range * 2.5f, rayCastLocalVariables.raycastMask))
            {
                float dot = Vector3.Dot(direction, rayCastLocalVariables.hitResult.normal);
                if (dot >= 0)
                {
                    if (checkInvert && Physics.Raycast(new Ray(originPosition + 0.1f * range * direction, direction), out RaycastHit invertHit, range * 2.5f, rayCastLocalVariables.raycastMask))
                    {
                        if (!invertHit.point.IsAlmostEqual(rayCastLocalVariables.hitResult.point))
                        {
                            dot = Vector3.Dot(direction, invertHit.normal);
                            if (dot < 0)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The tests run in order: points below the climb water level never climb, flat segments
        /// never climb, and points with no raycast hit always climb. Otherwise the point climbs
        /// when the absolute normal y is under a threshold set by the start tile's LogisticValue.
        /// For example, a y of 0.75 climbs at LogisticValue 3 (threshold 0.78) but not at 1.5
        /// (threshold 0.7).
        /// </summary>
        static bool CheckShouldClimb(InterpolatedPointData interpolatedPointData, ref RayCastLocalVariables rayCastLocalVariables)
        {
            if (interpolatedPointData.Position.y < rayCastLocalVariables.minShouldClimbWaterLevel)
            {
                return false;
            }

            if (interpolatedPointData.RaycastIgnored)
            {
                return false;
            }

            if (!interpolatedPointData.FoundByRaycast)
            {
                return true;
            }

            float minSlope = 0.68f;
            float logisticValue = rayCastLocalVariables.startTile.DefinitionAsset.Data.LogisticValue;
            if (logisticValue > 2)
            {
                minSlope = 0.78f;
            }
            else if (logisticValue > 1)
            {
                minSlope = 0.7f;
            }

            return Mathf.Abs(Vector3.Dot(interpolatedPointData.Normal, Vector3.up)) < minSlope;
        }
    }
}
