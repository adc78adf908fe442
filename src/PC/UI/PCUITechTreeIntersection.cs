using UnityEngine;

namespace PC.UI
{
    /// <summary>
    /// TechTreeIntersection, that is informed about Parent Branch's visual state.
    /// As some branches might have different states depending on the Child the Branch is connecting to, we
    /// are overriding the method that sets the state and additionally check state of every child connected.
    /// </summary>
    public class PCUITechTreeIntersection : PCUITreeIntersection
    {
        /// <summary>
        /// Only Available and Active are recomputed per child branch; every other state is passed to
        /// each branch unchanged.
        /// </summary>
        public override void Set(PCUITreeBranch.EVisualState state)
        {
            foreach (var b in Branches)
            {
                var resultState = state;
                if (state == PCUITreeBranch.EVisualState.Available || state == PCUITreeBranch.EVisualState.Active)
                {
                    // A child that is not a PCUITechTreeNode, or is null, falls through to
                    // Available.
                    var childNode = b.ChildNode as PCUITechTreeNode;
                    // An unlocked child wins over the parent state, so a line into an already
                    // unlocked perk always draws as Active.
                    if (childNode && !childNode.TechTreePerk.IsLocked())
                    {
                        resultState = PCUITreeBranch.EVisualState.Active;
                    }
                    else if (childNode && (!childNode.TechTreePerk.ParentPerksConditionFulfilled() || !childNode.TechTreePerk.IsPurchasable))
                    {
                        resultState = PCUITreeBranch.EVisualState.Unavailable;
                    }
                    else
                    {
                        resultState = PCUITreeBranch.EVisualState.Available;
                    }
                    
                    b.Refresh(resultState);
                }
                else
                {
                   b.Refresh(resultState); 
                }
            }
        }
    }
}
