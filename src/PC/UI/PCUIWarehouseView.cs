/*
 * Lists the executors of a building's logistic request handler as a pool of executor labels cloned
 * from a template, and runs Setup again whenever the handler reports its executors updated. Each
 * label is rebound to the executor at its position and follows that executor's new requests. A new
 * request triggers a re-sort that puts working labels ahead of idle ones. CleanCallbacksAction
 * collects the unsubscriptions made here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PC.Logistics;

using Sirenix.Utilities;


using UnityEngine;

using Zenject;

namespace PC.UI
{
    // Shows Workers executing supplying, storing, etc requests
    //
    public class PCUIWarehouseView : PCUIView
    {
        [SerializeField] private PCUIWarehouseExecutorLabel ExecutorLabel;
        [SerializeField] private RectTransform ExecutorLabelRoot;
        [Inject] PCUILabelStatesVisualDefinition LabelStatesVisualDefinition;

        /// <summary>
        /// Labels are reused by position across Setup calls and are created only when there are
        /// more executors than labels.
        /// </summary>
        List<PCUIWarehouseExecutorLabel> ExecutorLabels = new List<PCUIWarehouseExecutorLabel>();
        /// <summary>
        /// Remembers which executor each label was last bound to, so the old executor's
        /// EventRequestAdded can be detached when the label moves to another.
        /// </summary>
        Dictionary<PCUIWarehouseExecutorLabel, PCLogisticRequestExecutor> LabelExecutors = new Dictionary<PCUIWarehouseExecutorLabel, PCLogisticRequestExecutor>();

        public Action CleanCallbacksAction;

        public void Setup(PCBuildingFunctionModuleRequestHandler requestHandler)
        {
            gameObject.SetActive(true);
            
            if (ExecutorLabel.gameObject.activeSelf && ExecutorLabel.transform.parent)
                ExecutorLabel.gameObject.SetActive(false);

            requestHandler.EventExecutorsUpdated -= Setup;
            requestHandler.EventExecutorsUpdated += Setup;
            
            var index = 0;
            foreach (var executor in requestHandler.GetLogisticRequestReceiver()
                .GetExecutors())
            {

                PCUIWarehouseExecutorLabel label;
                if (index >= ExecutorLabels.Count)
                {
                    label = Instantiate<PCUIWarehouseExecutorLabel>(ExecutorLabel, ExecutorLabelRoot);
                    ExecutorLabels.Add(label);
                }
                else
                    label = ExecutorLabels[index];

                label.Initialize(LabelStatesVisualDefinition);

                label.SetupStateLabels(executor);
                label.gameObject.SetActive(true);
                label.transform.SetAsLastSibling();

                if (LabelExecutors.TryGetValue(label, out var previousExecutor))
                    previousExecutor.EventRequestAdded -= label.SetupStateLabels;
                LabelExecutors[label] = executor;

                executor.EventRequestAdded -= label.SetupStateLabels;
                executor.EventRequestAdded += label.SetupStateLabels;

                executor.EventRequestAdded -= SortWorkingExecutorLabelsFirst;
                executor.EventRequestAdded += SortWorkingExecutorLabelsFirst;

                label.CleanCallbacksAction -= SortWorkingExecutorLabelsFirst;
                label.CleanCallbacksAction += SortWorkingExecutorLabelsFirst;

                // The command is captured now, so the cleanup below unsubscribes this command even
                // if the executor later runs another.
                var command = executor.RequestExecuteCommand;
                
                if (command)
                {
                    label.SubscribeRequestProgress(command);
                }

                CleanCallbacksAction += () =>
                {
                    if (command)
                        label.UnsubscribeRequestProgress(command);

                    executor.EventRequestAdded -= label.SetupStateLabels;
                    requestHandler.EventExecutorsUpdated -= Setup;
                };

                index++;
            }

            // Labels at positions from index onward got no executor in this pass.
            this.Deactivate(ExecutorLabels, index);
        }

        private void SortWorkingExecutorLabelsFirst()
        {
            // Parameterless form for CleanCallbacksAction, which is an Action.
            SortWorkingExecutorLabelsFirst(null);
        }

        private void SortWorkingExecutorLabelsFirst(PCLogisticRequestExecutor executor)
        {
            // Example: with labels A (working), B (idle) and C (working) in list order, A and then
            // C are moved first, giving C, A, B among them; B is then moved last.
            var movedLabels = ExecutorLabels.Where( (label) => label.IsExecutorWorking).ToList( );
            var nonMovedLabels = ExecutorLabels.Except(movedLabels).ToList( );
            
            movedLabels.ForEach((label) => label.transform.SetAsFirstSibling( ));
            nonMovedLabels.ForEach((label) => label.transform.SetAsLastSibling( ));
        }
    }
}
