/*
 * A tech-tree branch line that chooses its visual state from perk lock states and intersections.
 * Refresh demotes Active to Available unless the child perk, or a perk past a child intersection,
 * is unlocked. It then passes the final state to a child intersection node when this branch has no
 * Intersection of its own. SetState forces Unavailable under a locked parent perk and hides lines
 * that another branch already draws over a shared intersection segment.
 */
using System.Linq;
using UnityEngine;

namespace PC.UI
{
    public class PCUITechTreeBranch : PCUITreeBranch
    {
        /// <summary>
        /// Hides the base property. The getter returns null when the base parent is not a
        /// PCUITechTreeNode.
        /// </summary>
        public new PCUITechTreeNode ParentNode
        {
            get => base.ParentNode as PCUITechTreeNode;
            set => base.ParentNode = value;
        }

        void SetIntersection(EVisualState state)
        {
            //if no separate intersection, set visual state of intersection node
            if (!Intersection)
            {
                var intersectionNode = ChildNode as PCUITechTreeIntersection;

                if (intersectionNode != null)
                    intersectionNode.Set(state);
            }
        }

        public override void Refresh(EVisualState state)
        {
            //do regular refresh
            var actualChild = ChildNode as PCUITechTreeNode;

            if (state == EVisualState.Active)
            {
                // Active is kept only when the child is a perk node whose perk is unlocked.
                if (actualChild && !actualChild.TechTreePerk.IsLocked())
                    state = EVisualState.Active;
                else
                {
                    //if we have intersection, then we need to check if any of the children is active
                    var intersection = ChildNode as PCUITechTreeIntersection;
                    if (intersection != null)
                    {
                        // Each branch without an unlocked perk resets the state to Available, and
                        // the first unlocked perk sets Active and stops the loop. An intersection
                        // with no branches leaves the state Active.
                        foreach (var branch in intersection.Branches)
                        {
                            var perkChild = branch.ChildNode as PCUITechTreeNode;
                            if (perkChild && !perkChild.TechTreePerk.IsLocked())
                            {
                                state = EVisualState.Active;
                                break;
                            }

                            state = EVisualState.Available;
                        }
                    }
                    else
                    {
                        state = EVisualState.Available;
                    }
                }
            }

            base.Refresh(state);
            SetIntersection(state);
        }
        
        public void SetActiveLineColor(Color color)
        {
            foreach (var branchTypeData in Active)
            {
                var target = branchTypeData.TargetObject;

                if (target)
                {
                    var lineRenderer = target.GetComponent<LineRenderer>();
                    // The method stops at the first target that lacks a LineRenderer, so later
                    // entries keep their colour.
                    if (!lineRenderer) return;

                    lineRenderer.startColor = color;
                    lineRenderer.endColor = color;
                }
            }
        }

        public void SetActiveLineMaterial(Material newSharedMaterial)
        {
            foreach (var branchTypeData in Active)
            {
                var target = branchTypeData.TargetObject;

                if (target)
                {
                    var lineRenderer = target.GetComponent<LineRenderer>();
                    // As in SetActiveLineColor, the first target without a LineRenderer ends the
                    // loop for the remaining entries.
                    if (!lineRenderer) return;
                    
                    lineRenderer.sharedMaterial = newSharedMaterial;
                }
            }
        }
        

        protected override void SetState(EVisualState state)
        {
            //if we are not active, check parent locked state
            if (State != EVisualState.Active && ParentNode && ParentNode.TechTreePerk &&
                ParentNode.TechTreePerk.IsLocked())
            {
                State = EVisualState.Unavailable;
            }

            base.SetState(state);

            //if set to unavailable, then we need to see if we should do any special handling
            if (State == EVisualState.Unavailable)
            {
                //if we are on the side of intersection node where branch is shared, just hide
                var childNode = ChildNode as PCUITechTreeNode;

                // The child's parent branch is another branch that owns the intersection, so this
                // branch only hides.
                if (childNode != null && childNode.ParentBranch && childNode.ParentBranch.Intersection &&
                    childNode.ParentBranch != this)
                {
                    HideVisuals();
                    return;
                }

                //if child node is intersection, check if we are not already done by other branch
                if (ChildNode is PCUITechTreeIntersection && ParentNode)
                {
                    // If this branch's end point lies on a sibling branch that also leads to an
                    // intersection, that sibling already draws the shared segment.
                    var initalStartEndPositions = GetInitialStartEndPositions();
                    var pointIsAlreadyDone = ParentNode.Branches.Any(b =>
                        b != this && b.ChildNode is PCUITechTreeIntersection
                                  && IsPointInsideBranch(b, initalStartEndPositions.end));
                    if (pointIsAlreadyDone)
                    {
                        HideVisuals();
                        return;
                    }
                }
            }
        }

        private bool IsPointInsideBranch(PCUITreeBranch branch, Vector3 point)
        {
            var positions = branch.GetInitialStartEndPositions();
            return IsPointInsideLineSegment(positions.start, positions.end, point);    
        }

        private bool IsPointInsideLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
        {
            var lineSegmentOfPoints = linePoint2 - linePoint1;
            // The point is projected onto the infinite line first, so its perpendicular distance
            // is ignored. A side result of 0 counts as lying within the segment.
            var pointOnLine = Math3d.ProjectPointOnLine(linePoint1, lineSegmentOfPoints.normalized, point);
            return (int) Math3d.PointOnWhichSideOfLineSegment(linePoint1, linePoint2, pointOnLine) == 0;
        }
    }
}
