/*
 * Executor for citizen-need links that opens the bottom-left toolbar's needs filter view on a
 * category. Only the Category child destination does anything, and it reads the first child id as
 * the category id.
 */
using PC.Citizens.Needs;
using PC.ContentLock;
using PC.Extensions;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    [CreateAssetMenu(fileName = "PCUIHyperlinkExecutorFilterView", menuName = "PC/UI/Hyperlink/Executor/FilterView")]
    public class PCUIHyperlinkExecutorFilterView : PCUIHyperlinkExecutor
    {
        [Inject] private PCUIBottomLeftToolbar BottomLeftToolbar;
        [Inject] private PCCitizenNeedsDataManager NeedsDataManager;
        public override PCDataHyperlinksTuple.EDestination Target => PCDataHyperlinksTuple.EDestination.CitizenNeed;

        protected override PCContentLockManagerState.EContentLockType ContentLockTypeTarget => PCContentLockManagerState.EContentLockType.PanelCitizens;

        protected override void Execute(PCDataHyperlinksTuple.EChildDestination destination, params string[] childTargets)
        {
            // With no toolbar injected the call is a no-op for every destination.
            if (BottomLeftToolbar == null) return;

            if (destination == PCDataHyperlinksTuple.EChildDestination.Category)
            {
                // Only childTargets[0] is read, so extra ids are ignored; the second argument is
                // always null here.
                BottomLeftToolbar.SetAndShowNeedsFilterView(NeedsDataManager.GetCategoryAssetByID(childTargets[0]), null);
            }
        }
    }
}
