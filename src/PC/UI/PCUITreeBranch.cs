/*
 * Draws one connection line from a tree node, or from an intersection when one is set, to a child
 * node. RebuildVisuals turns the two nodes' positions, their widths and any world-space redirect
 * points into offsets from that visual parent. It fans the start point out among sibling branches,
 * then shapes the points into a spline or a straight line with rounded corners. The result goes
 * into every LineRenderer listed in the four state lists. Refresh picks which list's objects are
 * shown, and once Active is reached the state no longer changes. RebuildVisuals does nothing until
 * both a visual parent and ChildNode are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace PC.UI
{
    public class PCUITreeBranch : MonoBehaviour
    {
        /// <summary>
        /// Each value selects the one list of BranchTypeData objects that ShowVisuals switches on.
        /// </summary>
        public enum EVisualState
        {
            Available,
            Unavailable,
            Active,
            OR
        }
        
        /// <summary>
        /// One visual piece of the branch; when its object carries a LineRenderer, RebuildVisuals
        /// writes the path into it, and in play mode a non-zero RandomUVOffsetForce scales a
        /// per-object random texture offset.
        /// </summary>
        [Serializable]
        public class BranchTypeData
        {
            public GameObject TargetObject;
            public Vector2 RandomUVOffsetForce;
        }
        
        [SerializeField]
        public PCUITreeNode ParentNode;
        [SerializeField]
        public PCUITreeNode ChildNode;
        [SerializeField]
        public PCUITreeIntersection Intersection;
        /// <summary>
        /// World-space points the line bends through, in order from parent to child; null or empty
        /// gives a direct line.
        /// </summary>
        [SerializeField]
        public Vector3[] RedirectPoints;

        /// <summary>
        /// Fraction of a node's width (sizeDelta.x, at least 1) times the child's x scale by which
        /// each end of the line is moved away from its node's centre.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f)]
        public float RadialOffset = 1.0f;
        /// <summary>
        /// Spline jitter scale; the offset range is this divided by (1 + 0.2 × sibling count),
        /// times half the segment length.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f)]
        public float NoiseForce = 0.1f;
        /// <summary>
        /// Moves the spline's two inner control points per segment: higher values put the first one
        /// later and the second one earlier along the segment.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f)]
        public float TangentSeek = 0.3f;
        /// <summary>
        /// Blend from 0 (keep each start direction) to 1 (fully even angles around the parent) used
        /// to fan out sibling branches; 0 switches the fan-out off.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f)]
        public float ConnectionsSpread = 0.3f;
        /// <summary>
        /// Upper bound on the summed leg lengths used to size a rounded corner in straight-line
        /// mode.
        /// </summary>
        [SerializeField] 
        public float MaxCornerRange = 50.0f;
        
        [SerializeField]
        protected List<BranchTypeData> Available;
        [SerializeField]
        protected List<BranchTypeData> Unavailable;
        [SerializeField]
        protected List<BranchTypeData> Active;
        [SerializeField]
        protected List<BranchTypeData> OR;
        
        /// <summary>
        /// Starts as Available; SetState keeps it at Active once it gets there.
        /// </summary>
        protected EVisualState State;
        private Vector3 StartPos;
        private Vector3 EndPos;
        
        /// <summary>
        /// Takes the child first, then the parent; the GameObject is renamed "parent-&gt;child"
        /// after the two node names.
        /// </summary>
        public virtual void Setup(PCUITreeNode childNode, PCUITreeNode parentNode)
        {
            ParentNode = parentNode;
            ChildNode = childNode;
            name = parentNode.name + "->" + childNode.name;
        }
        
        public virtual void SetParentNode(PCUITreeNode parentNode)
        {
            ParentNode = parentNode;
        }
        
        public virtual void SetIntersection(PCUITreeIntersection intersection)
        {
            Intersection = intersection;
        }

        /// <summary>
        /// Converts each world-space redirect point into an offset from the visual parent's
        /// position, the same frame GetInitialStartEndPositions uses. Callers check RedirectPoints
        /// for null before calling.
        /// </summary>
        private Vector3[] GetRedirectPositions()
        {
            var list = new List<Vector3>();
            
            for (var index = 0; index < RedirectPoints.Length; index++)
            {
                var point = RedirectPoints[index];
                
                PCUITreeNode visualParentNode = ParentNode;
                if (Intersection)
                {
                    visualParentNode = Intersection;
                }

                var vector = point - visualParentNode.transform.position;
                list.Add(vector);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Both results are offsets from the visual parent's position. Example: parent 100 wide,
        /// child 80 wide, scale 1, RadialOffset 0.5, child 300 units to the right: start is
        /// (50,0,0), end is 300 − 40 = (260,0,0).
        /// </summary>
        public (Vector3 start, Vector3 end) GetInitialStartEndPositions()
        {
            PCUITreeNode visualParentNode = ParentNode;
            if (Intersection)
            {
                visualParentNode = Intersection;
            }
            
            Vector3 diff = ChildNode.transform.position - visualParentNode.transform.position;
            Vector3 diffDir = diff.normalized;
            
            // Widths below 1 are raised to 1, so a zero-sized rect still gets an offset.
            float startXBase = Math.Max(((RectTransform)visualParentNode.transform).sizeDelta.x, 1f);
            float endXBase = Math.Max(((RectTransform)ChildNode.transform).sizeDelta.x, 1f);
                
            var radialOffset = startXBase * ChildNode.transform.lossyScale.x * RadialOffset * diffDir;
            Vector3 startPos = Vector3.zero + radialOffset;

            radialOffset = endXBase * ChildNode.transform.lossyScale.x * RadialOffset * diffDir;
            Vector3 endPos;
            // With redirects the end offset follows the last redirect-to-child direction instead,
            // so the line meets the child from the side it actually arrives on; an empty array
            // keeps the parent-to-child direction.
            if (RedirectPoints != null && RedirectPoints.Length > 0)
            {
                var newEndPos = (ChildNode.transform.position - RedirectPoints.LastOrDefault()).normalized;
                radialOffset = endXBase * ChildNode.transform.lossyScale.x * RadialOffset * newEndPos;
            }

            endPos = diff - radialOffset;
            
            return (startPos, endPos);
        }
        
        public void RebuildVisuals()
        {
            RebuildVisuals(false);
        }

        public void RebuildVisualsForStraightLine()
        {
            RebuildVisuals(true);
        }
        
        /// <summary>
        /// Only the start point is fanned out; the end always stays where
        /// GetInitialStartEndPositions put it.
        /// </summary>
        public void RebuildVisuals(bool straightLine)
        {
            PCUITreeNode visualParentNode = ParentNode;
            if (Intersection)
            {
                visualParentNode = Intersection;
            }
            
            if (!visualParentNode || !ChildNode)
            {
                return;
            }

            var (startPos, endPos) = GetInitialStartEndPositions();

            // Fan-out needs at least two outgoing branches on the visual parent. The incoming
            // ParentBranch is placed first in the list. Every branch gets a counter-clockwise
            // angle around Z, measured from the first branch's start direction. The outgoing
            // branches are then sorted by angle, and ConnectionsSpread pulls each one toward an
            // evenly spaced slot.
            if (visualParentNode.Branches.Count > 1 && ConnectionsSpread > 0.0f)
            {
                var visualBranches = visualParentNode.Branches.ToList();
                if (visualParentNode.ParentBranch)
                {
                    visualBranches.Insert(0, visualParentNode.ParentBranch);
                }
                
                var dict = new Dictionary<PCUITreeBranch, float>();
                var count = visualBranches.Count;
                var idx = 0;
                var dir = Vector3.right;
                float baseAngle = 0;
                
                foreach (var branch in visualBranches)
                {
                    var (start, end) = branch.GetInitialStartEndPositions();
                    // A branch with redirects leaves toward its first redirect, so that offset
                    // stands in for its start direction.
                    if (branch.RedirectPoints != null && branch.RedirectPoints.Length > 0)
                    {
                        var redirects = branch.GetRedirectPositions();
                        (start, end) = (redirects.FirstOrDefault(), end);
                    }
                    
                    // The incoming branch is seen from this end: its end offset, negated, points
                    // back the way that branch arrives.
                    if (branch == visualParentNode.ParentBranch)
                    {
                        start = -end;
                    }
                
                    Vector3 fromD = start;
                    // The first branch in the list sets the reference direction, so its own angle,
                    // and baseAngle, is 0.
                    if (idx == 0)
                    {
                        dir = fromD.normalized;
                    }

                    // Angles are folded into 0..360 so the sort runs counter-clockwise from the
                    // reference.
                    var angle = Vector3.SignedAngle(dir, fromD, Vector3.forward);
                    if (angle < 0)
                    {
                        angle += 360;
                    }

                    if (idx == 0)
                    {
                        baseAngle = angle;
                    }
                    
                    if (branch != visualParentNode.ParentBranch)
                    {
                        dict.Add(branch, angle);
                    }
                    
                    idx++;
                }
                
                // Slot 0 belongs to the incoming branch when there is one, so outgoing slots start
                // at 1. Example: an incoming branch plus children at 100, 150 and 300 degrees
                // gives count 4 and slots 90, 180 and 270; with ConnectionsSpread 0.3 the angles
                // become 97, 159 and 291.
                idx = visualParentNode.ParentBranch ? 1 : 0;
                foreach (var value in dict.OrderBy(a => a.Value))
                {
                    var branch = value.Key;
                    var angle = value.Value;
                    
                    angle = Mathf.LerpAngle(angle, baseAngle + 360 * ((float)idx / count), ConnectionsSpread);
                    
                    if (branch == this)
                    {
                        // Rotates the reference direction by the blended angle and keeps the
                        // original distance from the parent, so only the start point's direction
                        // changes.
                        startPos = Quaternion.AngleAxis(angle, Vector3.forward) * dir * startPos.magnitude;
                        break;
                    }

                    idx++;
                }
            }

            // The HashSet keeps an entry found in more than one state list only once, so its line
            // is written once.
            var targetObjects = new HashSet<BranchTypeData>();
            targetObjects.AddRange(Available);
            targetObjects.AddRange(Unavailable);
            targetObjects.AddRange(Active);
            targetObjects.AddRange(OR);

            var targetLines = new List<LineRenderer>();
            foreach (var obj in targetObjects)
            {
                var gameObject = obj.TargetObject;
                if (gameObject)
                {
                    var line = gameObject.GetComponent<LineRenderer>();
                    if (line)
                    {
                        // Seeding with the object's instance ID (ID + 123 for y) gives each object
                        // the same offset on every rebuild, at the cost of reseeding
                        // UnityEngine.Random's shared state. Reading line.material gives the
                        // renderer its own material instance, so the offset does not reach other
                        // renderers.
                        if (Application.isPlaying && obj.RandomUVOffsetForce.IsNotAlmostZero())
                        {
                            var force = obj.RandomUVOffsetForce;
                            Random.InitState(gameObject.GetInstanceID());
                            force.x *= Random.value;
                            Random.InitState(gameObject.GetInstanceID() + 123);
                            force.y *= Random.value;
                            line.material.SetTextureOffset(ShaderPropertyIDs.MainTexture, force);
                        }
                        
                        targetLines.Add(line);
                    }
                }
            }
            
            if (targetLines.Count > 0)
            {
                // Path order: start, then each redirect as an offset from the visual parent, then
                // end.
                var linePositions = new List<Vector3>();

                Vector3[] transformedArray = null;
                int amount = 0;

                linePositions.Add(startPos);
                
                if (RedirectPoints != null)
                {
                    var redirectPositions = GetRedirectPositions();
                    foreach (var position in redirectPositions)
                    {
                        linePositions.Add(position);
                    }
                }
                
                linePositions.Add(endPos);
                
                if (straightLine)
                {
                    var (array, count) = GetPositionArrayForSimpleLine(linePositions);
                    
                    transformedArray = array;
                    amount = count;
                }
                else
                {
                    var (array, count) = GetPositionArrayForSpline(visualParentNode, linePositions);
                    
                    transformedArray = array;
                    amount = count;
                }
                
                // Each line gets its own copy of the points, divided component-wise by the line's
                // world scale so a scaled line object does not stretch the path; a zero scale
                // component gives infinite values.
                foreach (var line in targetLines)
                {
                    var scale = line.transform.lossyScale;
                    var list = transformedArray.ToArray();
                    for (var index = list.Length - 1; index >= 0; index--)
                    {
                        var value = list[index];
                        value.x /= scale.x;
                        value.y /= scale.y;
                        value.z /= scale.z;

                        list[index] = value;
                    }

                    line.positionCount = amount;
                    line.SetPositions(list);
                }
            }
        }
        
        /// <summary>
        /// Builds control points for LeanTween's LTSpline: each segment adds two inner points, and
        /// the path's outer points are doubled as the spline's end controls. Two positions give
        /// from, from, p2, p3, to, to. Returns the spline's adjusted points and their count.
        /// </summary>
        private Tuple<Vector3[], int> GetPositionArrayForSpline(PCUITreeNode visualParentNode, List<Vector3> positions)
        {
            // More siblings lower the noise and push the first control point further along the
            // segment. Example with the defaults (NoiseForce 0.1, TangentSeek 0.3) and 3 branches:
            // commonParenX 0.6, noise 0.0625, newFactor 0.21, baseFactor 0.85.
            float commonParenX = 0.2f * visualParentNode.Branches.Count;
            float noise = NoiseForce / (commonParenX + 1.0f);
            float newFactor = 0.5f * Mathf.Clamp(TangentSeek + 0.2f * commonParenX, 0f, 1f);
            float baseFactor = 1f - 0.5f * TangentSeek;
            
            var list = new List<Vector3>();
            for (var i = 0; i <= positions.Count - 2; i++)
            {
                var array = new List<Vector3>();
                
                var from = positions[i];
                var to = positions[i + 1];
                
                var distanceBetween = (to - from).magnitude;
                // The jitter range grows with segment length: a 200-unit segment with noise 0.0625
                // allows ±6.25.
                var tempNoise = noise * (distanceBetween * 0.5f);
                
                // Seeding from the endpoint values means the same endpoints always give the same
                // jitter across rebuilds; the +1 seeds below give the second point different
                // values.
                Random.InitState(from.GetHashCode());
                var randomOffsetX = Random.Range(-tempNoise, tempNoise);
                Random.InitState(to.GetHashCode());
                var randomOffsetY = Random.Range(-tempNoise, tempNoise);

                var dir = from.normalized;
                var randomOffset = new Vector3(randomOffsetX, randomOffsetY, 0);
            
                var p2 = Vector3.Lerp(from, to, newFactor);
                // Swings the first inner point 70% of the way onto the ray from the parent through
                // the segment's start, keeping its distance, so the curve leaves along that ray;
                // for the first segment this is the fanned start direction.
                p2 = Vector3.Lerp(p2, dir * p2.magnitude, 0.7f);
                p2 += randomOffset;
            
                Random.InitState(from.GetHashCode() + 1);
                randomOffsetX = Random.Range(-tempNoise, tempNoise);
                Random.InitState(to.GetHashCode() + 1);
                randomOffsetY = Random.Range(-tempNoise, tempNoise);
                
                var p3 = Vector3.Lerp(from, to, baseFactor) + new Vector3(randomOffsetX, randomOffsetY, 0);

                if (i == 0)
                {
                    array.Add(from);
                    array.Add(from);
                }
            
                array.Add(p2);
                array.Add(p3);
            
                if (i == positions.Count - 2)
                {
                    array.Add(to);
                    array.Add(to);
                }
            
                list.AddRange(array);
            }
            
            var spline = new LTSpline(list.ToArray());
            return new Tuple<Vector3[], int>(spline.ptsAdj, spline.ptsAdjLength);
        }

        /// <summary>
        /// Rounds each real corner: an interior point whose incoming and outgoing directions
        /// differ, and are not opposite, is replaced by seven points. These run from pStart on the
        /// incoming leg, through a corner point pulled toward the chord midpoint, to pEnd on the
        /// outgoing leg. Two or fewer positions are returned unchanged, and a zero-length leg is
        /// left as is.
        /// </summary>
        private Tuple<Vector3[], int> GetPositionArrayForSimpleLine(List<Vector3> positions)
        {
            if (positions.Count > 2)
            {
                var list = positions.ToList();
                // Each corner cuts 10% of min(MaxCornerRange, both leg lengths added) from each
                // leg. Example: legs of 100 and 200 with the default 50 cut 5 units on each side.
                var length = 0.1f;
                
                var point = list[0];
                for (var i = 1; i < list.Count - 1; i++)
                {
                    var p1 = list[i];
                    var p2 = list[i + 1];

                    var diff = p1 - point;
                    var diff2 = p2 - p1;

                    var diff1Norm = diff.normalized;
                    var diff2Norm = diff2.normalized;

                    if (!diff1Norm.IsAlmostEqual(diff2Norm) && !diff1Norm.IsAlmostEqual(-diff2Norm))
                    {
                        var maxMagnitude = Mathf.Min(MaxCornerRange, Mathf.Min(diff.magnitude + diff2.magnitude));
                        var pStart = p1 - length * maxMagnitude * diff1Norm;
                        var pEnd = p1 + length * maxMagnitude * diff2Norm;
                        var center = (pStart + pEnd) * 0.5f;
                        
                        // The inserts and increments leave the original corner at centerIndex and
                        // end with i on pEnd, so the loop's i++ lands on the next original point;
                        // point keeps the unrounded corner for the next direction test.
                        list.Insert(i, pStart);
                        i++;
                        
                        list.Insert(i, Vector3.Lerp(Vector3.Lerp(p1, pStart, 0.66f), center, 0.05f));
                        i++;
                        list.Insert(i, Vector3.Lerp(Vector3.Lerp(p1, pStart, 0.33f), center, 0.25f));
                        i++;
                        var centerIndex = i; 
                        i++;
                        list.Insert(i, Vector3.Lerp(Vector3.Lerp(p1, pEnd, 0.33f), center, 0.25f));
                        i++;
                        list.Insert(i, Vector3.Lerp(Vector3.Lerp(p1, pEnd, 0.66f), center, 0.05f));
                        i++;

                        list.Insert(i, pEnd);

                        // The corner itself moves 45% toward the chord midpoint, while its
                        // neighbours lie between the legs and that midpoint.
                        list[centerIndex] = Vector3.Lerp(p1, center, 0.45f);
                    }

                    point = p1;
                }

                return new Tuple< Vector3[], int>(list.ToArray(), list.Count);
            }
            
            return new Tuple<Vector3[], int>(positions.ToArray(), positions.Count);
        }
        
        public virtual void Refresh(EVisualState state)
        {
            SetState(state);
        }
        
        /// <summary>
        /// Active is final: once it is set, later states are ignored. Otherwise every list is
        /// hidden first so only the new state's objects stay on; every listed entry needs a
        /// TargetObject here.
        /// </summary>
        protected virtual void SetState(EVisualState state)
        {
            if (State == EVisualState.Active)
            {
                return;
            }

            State = state;

            HideVisuals();
            ShowVisuals();
        }

        protected void ShowVisuals()
        {
            switch (State)
            {
                case EVisualState.Available:
                    Available.ForEach(piece => { piece.TargetObject.SetActive(true); });
                    break;
                case EVisualState.Unavailable:
                    Unavailable.ForEach(piece => { piece.TargetObject.SetActive(true); });
                    break;
                case EVisualState.Active:
                    Active.ForEach(piece => { piece.TargetObject.SetActive(true); });
                    break;
                case EVisualState.OR:
                    OR.ForEach(piece => { piece.TargetObject.SetActive(true); });
                    break;
                default:
                    // Reached only for a value outside the four named states.
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected void HideVisuals()
        {
            Available.ForEach(piece => { piece.TargetObject.SetActive(false); });
            Unavailable.ForEach(piece => { piece.TargetObject.SetActive(false); });
            Active.ForEach(piece => { piece.TargetObject.SetActive(false); });
            OR.ForEach(piece => { piece.TargetObject.SetActive(false); });
        }
    }
}
