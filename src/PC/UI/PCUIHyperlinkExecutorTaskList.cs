/*
 * Executor for task links that always opens the storage task view through the PCUIController
 * singleton, ignoring the child destination and ids.
 */
using PC.ContentLock;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    [CreateAssetMenuAttribute(fileName = "PCUIHyperlinkExecutorTaskList", menuName = "PC/UI/Hyperlink/Executor/TaskList")]
    public class PCUIHyperlinkExecutorTaskList : PCUIHyperlinkExecutor
    {
        public override PCDataHyperlinksTuple.EDestination Target => PCDataHyperlinksTuple.EDestination.Task;

        protected override PCContentLockManagerState.EContentLockType ContentLockTypeTarget => PCContentLockManagerState.EContentLockType.Task;

        protected override void Execute(PCDataHyperlinksTuple.EChildDestination destination, params string[] childTargets)
        {
            PCUIController.Instance.StorageTasksView.ShowTaskViewForStructureInstance();
        }
    }
}
