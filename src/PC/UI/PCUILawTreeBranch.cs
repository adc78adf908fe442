/*
 * Tree branch between law nodes whose visual state follows whether the laws at its ends are
 * established. Refresh promotes or demotes the requested state and passes it to the base branch.
 * It then forwards the state to a child intersection when Intersection is not set on this branch.
 * SetState also marks the branch Unavailable when its parent law is not established.
 */
using PC.Laws;
using UnityEngine.Events;

namespace PC.UI
{
    public class PCUILawTreeBranch : PCUITreeBranch
    {
        public new PCUILawTreeNode ParentNode
        {
            get => base.ParentNode as PCUILawTreeNode;
            set => base.ParentNode = value;
        }

        public new PCUILawTreeNode ChildNode
        {
            get => base.ChildNode as PCUILawTreeNode;
            set => base.ChildNode = value;
        }

        public bool ParentNodeEstablished => ParentNode && ParentNode.Law.Established;
        public bool ChildNodeEstablished => ChildNode && ChildNode.Law && ChildNode.Law.Established;

        public bool ParentNodeExcluded => ParentNode && !ParentNode.Law.LawExclusionConditionPassed;

        public override void Refresh(EVisualState state)
        {
            // Active stays Active only if the child law is established, or if the child is an
            // intersection with any branch leading to an established law. Otherwise it drops to
            // Available; with branches A (not established) and B (established), B keeps it Active.
            if (state == EVisualState.Active)
            {
                if (ChildNodeEstablished)
                {
                    state = EVisualState.Active;
                }
                else
                {
                    if (base.ChildNode is PCUILawTreeIntersection intersection)
                    {
                        // With an empty Branches list the loop does nothing and the state stays
                        // Active.
                        foreach (var lawTreeBranch in intersection.Branches)
                        {
                            if (lawTreeBranch.ChildNode is PCUILawTreeNode lawTreeNode && lawTreeNode.Law && lawTreeNode.Law.Established)
                            {
                                state = EVisualState.Active;
                                break;
                            }
                            else
                            {
                                state = EVisualState.Available;
                            }
                        }
                    }
                    else
                    {
                        state = EVisualState.Available;
                    }
                }
            }
            else if (state == EVisualState.Available)
            {
                // Available is raised to Active when the child law is established; any other
                // requested state passes through unchanged.
                if (ChildNodeEstablished)
                {
                    state = EVisualState.Active;
                }
                else
                {
                    state = EVisualState.Available;
                }
            }

            base.Refresh(state);

            SetIntersection(state);
        }

        private void SetIntersection(EVisualState state)
        {
            // Forwarding happens only when Intersection evaluates as false, and only into a child
            // that is a PCUILawTreeIntersection.
            if (!Intersection)
            {
                if(base.ChildNode is PCUILawTreeIntersection intersection)
                {
                    intersection.Set(state);
                }
            }
        }

        protected override void SetState(EVisualState state)
        {
            // This check uses the previous State, not the incoming one, and writes Unavailable
            // before base.SetState runs; the base call then receives the requested state.
            if (State != EVisualState.Active && !Intersection && ParentNode && ParentNode.Law && !ParentNode.Law.Established)
            {
                State = EVisualState.Unavailable;
            }
            base.SetState(state);
        }

        public bool VerifyParentNode(PCLaw law)
        {
            // True only when the parent node holds exactly this law and that law is established.
            return ParentNode && ParentNode.Law == law && law.Established;
        }
    }
}
