/*
 * Executor for action-panel links that opens the buildings toolbar. With Self it toggles the
 * toolbar on a specific building or, failing that, on a logistic road with the same id. With
 * Category it toggles a building category, optionally on one button in it.
 */
using PC.ContentLock;
using PC.Logistics;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    [CreateAssetMenuAttribute(fileName = "PCUIHyperlinkExecutorMainToolbar", menuName = "PC/UI/Hyperlink/Executor/MainToolbar")]
    public class PCUIHyperlinkExecutorMainToolbar : PCUIHyperlinkExecutor
    {
        [Inject] private PCUIBuildingsToolbarView MainToolbarView;
        [Inject] private PCBuildingManager        BuildingManager;
        [Inject] private PCLogisticManager        LogisticManager;

        public override PCDataHyperlinksTuple.EDestination Target => PCDataHyperlinksTuple.EDestination.ActionPanel;

        protected override PCContentLockManagerState.EContentLockType ContentLockTypeTarget => PCContentLockManagerState.EContentLockType.ActionPanel;

        protected override void Execute(PCDataHyperlinksTuple.EChildDestination destination, params string[] childTargets)
        {
            // Read before the destination is checked, so every call needs at least one child
            // target.
            var actionOrToolbarID                                   = childTargets[0];

            // Falls back to a scene search when injection left the view null; the found view is
            // cached in the field for later calls.
            if(MainToolbarView == null) MainToolbarView = FindObjectOfType<PCUIBuildingsToolbarView>();

            if (destination == PCDataHyperlinksTuple.EChildDestination.Self)
            {
                // Buildings are tried first; a road is looked up only when no building has this
                // id, and an id matching neither does nothing.
                if (BuildingManager.TryGetBuilding(actionOrToolbarID, out PCBuilding borderBuilding))
                {
                    MainToolbarView.ToggleToolbarOnBuilding(borderBuilding);
                }
                else if (LogisticManager.TryGetLogisticRoad(actionOrToolbarID, out PCLogisticRoad borderRoad))
                {
                    MainToolbarView.ToggleToolbarOnBuilding(borderRoad);
                }
            }
            else if (destination == PCDataHyperlinksTuple.EChildDestination.Category)
            {
                // A second id, when present, names the toolbar button inside the category; e.g.
                // ["X", "Y"] passes category X and button Y, while ["X"] passes X and null.
                if (childTargets.Length > 1)
                {
                    string toolbarButtonStringID = childTargets[1];
                    MainToolbarView.ToggleToolbarOnBuildingCategory(actionOrToolbarID, toolbarButtonStringID);
                }
                else
                {
                    MainToolbarView.ToggleToolbarOnBuildingCategory(actionOrToolbarID, null);
                }
            }
        }
    }
}
