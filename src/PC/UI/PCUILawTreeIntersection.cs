/*
 * Sets the look of every branch leaving a law tree intersection from one requested state, refining
 * Active and Available per branch by the law of the branch's child node; any other requested state
 * passes to each branch unchanged.
 */
using UnityEngine;

namespace PC.UI
{
    /// <summary>
    /// Represents an intersection in the PC law tree user interface.
    /// An intersection is a point where multiple branches meet.
    /// </summary>
    public class PCUILawTreeIntersection : PCUITreeIntersection
    {
        /// <summary>
        /// Sets the visual state of the law tree intersection and its branches.
        /// </summary>
        /// <param name="state">The visual state to set.</param>
        public override void Set(PCUITreeBranch.EVisualState state)
        {
            foreach (PCUITreeBranch b in Branches)
            {
                // tempState starts as the requested state, so the default case refreshes the
                // branch with it as is.
                var tempState = state;

                switch (state)
                {
                    case PCUITreeBranch.EVisualState.Active:
                        // For an Active request, an established child law keeps the branch Active,
                        // a child law that fails its exclusion condition shows Unavailable, and
                        // anything else, including a child that is not a law node, shows
                        // Available.
                        PCUILawTreeNode childLawNode = b.ChildNode as PCUILawTreeNode;
                        if (childLawNode && childLawNode.Law.Established)
                        {
                            tempState = PCUITreeBranch.EVisualState.Active;
                        }
                        else if (childLawNode && !childLawNode.Law.LawExclusionConditionPassed)
                        {
                            tempState = PCUITreeBranch.EVisualState.Unavailable;
                        }
                        else 
                        {
                            tempState = PCUITreeBranch.EVisualState.Available;
                        }

                        b.Refresh(tempState);

                        break;
                    case PCUITreeBranch.EVisualState.Available:
                        PCUILawTreeNode childNode = b.ChildNode as PCUILawTreeNode;
                        // An Available request becomes Unavailable only when the child law exists
                        // and fails its exclusion condition.
                        if (childNode && childNode.Law && !childNode.Law.LawExclusionConditionPassed)
                        {
                            tempState = PCUITreeBranch.EVisualState.Unavailable;
                        }
                        else
                        {
                            tempState = PCUITreeBranch.EVisualState.Available;
                        }
                        b.Refresh(tempState);
                        break;
                    default:
                        b.Refresh(tempState);
                        break;
                }
            }
        }
    }
}
