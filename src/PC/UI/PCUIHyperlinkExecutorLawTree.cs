/*
 * Executor for law links that opens the law tree focused on one law. Only the Self child
 * destination is handled; the first child id is looked up as a law id, and an unknown id opens
 * nothing.
 */
using PC.ContentLock;
using PC.Laws;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    [CreateAssetMenuAttribute(fileName = "PCUIHyperlinkExecutorLawTree", menuName = "PC/UI/Hyperlink/Executor/LawTree")]
    public class PCUIHyperlinkExecutorLawTree : PCUIHyperlinkExecutor
    {
        [Inject] private PCUILawTreeManager UILawTreeManager;
        [Inject] private PCLawManager       LawManager;

        public override PCDataHyperlinksTuple.EDestination Target => PCDataHyperlinksTuple.EDestination.Law;

        protected override PCContentLockManagerState.EContentLockType ContentLockTypeTarget => PCContentLockManagerState.EContentLockType.Laws;

        protected override void Execute(PCDataHyperlinksTuple.EChildDestination destination, params string[] childTargets)
        {
            if (destination == PCDataHyperlinksTuple.EChildDestination.Self)
            {
                if (LawManager.TryGetLawById(childTargets[0], out PCLaw selectedLaw))
                {
                    UILawTreeManager.ShowLawTreeWithLawFocus(selectedLaw);
                }
            }
        }
    }
}
