/*
 * A tree node that passes a branch visual state to each of its outgoing branches.
 */
namespace PC.UI
{
    public class PCUITreeIntersection : PCUITreeNode
    {
        public virtual void Set(PCUITreeBranch.EVisualState state)
        {
            foreach (var branch in Branches)
            {
                branch.Refresh(state);
            }
        }
    }
}
