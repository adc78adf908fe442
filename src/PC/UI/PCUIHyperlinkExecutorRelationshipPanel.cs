/*
 * Executor for tribe-table links that opens the tribe relations window with one tribe selected.
 * The tribe comes from a tribe id (Category) or from a 1-based position in the citizen manager's
 * tribe list (Index). The window opens only for a tribe that was found and is active.
 */
using PC.Citizens;
using PC.ContentLock;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    [CreateAssetMenuAttribute(fileName = "PCUIHyperlinkExecutorRelationshipPanel", menuName = "PC/UI/Hyperlink/Executor/RelationshipPanel")]
    public class PCUIHyperlinkExecutorRelationshipPanel : PCUIHyperlinkExecutor
    {
        [Inject] private PCUITribesInfoAndRelationsView TribeWindow;
        [Inject] private PCCitizenManager              CitizenManager;

        public override PCDataHyperlinksTuple.EDestination Target => PCDataHyperlinksTuple.EDestination.TribeTable;

        protected override PCContentLockManagerState.EContentLockType ContentLockTypeTarget => PCContentLockManagerState.EContentLockType.TribeRelations;

        protected override void Execute(PCDataHyperlinksTuple.EChildDestination destination, params string[] childTargets)
        {
            PCCitizenTribe firstTribe = null;
            switch (destination)
            {
                // Category reads childTargets[0] as a tribe id and also reads childTargets[1], so
                // this branch needs at least two ids.
                case PCDataHyperlinksTuple.EChildDestination.Category:
                    if (CitizenManager.TryGetTribeById(childTargets[0], out PCCitizenTribe targetTribe))
                    {
                        firstTribe = targetTribe;
                        CitizenManager.TryGetTribeById(childTargets[1], out _);
                    }
                    break;
                case PCDataHyperlinksTuple.EChildDestination.Index:
                    // Index values are 1-based: "1" selects the first tribe returned by GetTribes.
                    // A non-numeric first id leaves firstTribe null, so nothing opens.
                    if (int.TryParse(childTargets[0], out int firstIndex))
                    {
                        var availableJobs = CitizenManager.GetTribes();
                        firstTribe = availableJobs[firstIndex-1];
                        if (int.TryParse(childTargets[1], out int secondIndex))
                        {
                            var secondTribe = availableJobs[secondIndex-1];
                        }
                    }
                    break;
            }
            // Any other child destination, or a lookup that fails, leaves firstTribe null and
            // skips the window.
            if (firstTribe && firstTribe.IsActive())
            {
                TribeWindow.ShowTribeRelationsWindowWithTribeSelected(firstTribe);
            }
        }
    }
}
