/*
 * Shows one logistics executor as a label. While it is working, the label reads "Working" with a
 * distance progress slider, a description of the executing request and a queue count; otherwise it
 * reads "Idle" with those parts hidden. While a request runs, the label follows its command's
 * progress, completion and cancel events. On completion or cancel, it turns idle and invokes
 * CleanCallbacksAction, which holds the unsubscription added by SetupStateLabels plus whatever
 * owners attach.
 */
using System;

using PC.Logistics;

using TMPro;


using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIWarehouseExecutorLabel : PCUIBasicLabel
    {
        [SerializeField] private Slider ProgressSlider;
        [SerializeField] private TextMeshProUGUI StateText;
        [SerializeField] private TextMeshProUGUI QueueText;

        private bool Initialized = false;

        public Action CleanCallbacksAction;

        /// <summary>
        /// Reads the displayed value text, so it reflects what SetupStateLabels or
        /// OnRequestCompleted last wrote.
        /// </summary>
        public bool IsExecutorWorking => GetValue.text == "Working";

        public void Initialize(PCUILabelStatesVisualDefinition statesVisualDefinition)
        {
            // Runs once per label; later calls return at once.
            if (Initialized)
                return;

            Initialized = true;

            if (StateText.gameObject.activeSelf && StateText.transform.parent)
                StateText.gameObject.SetActive(false);
        }

        public void SetupStateLabels(PCLogisticRequestExecutor executor)
        {
            SetTitle("Citizen");

            if (executor.IsExecutingRequest())
            {
                SubscribeRequestProgress(executor.RequestExecuteCommand);
                // The cleanup reads executor.RequestExecuteCommand when it runs, not when it is
                // added.
                CleanCallbacksAction += () =>
                {
                    if (executor.RequestExecuteCommand)
                        UnsubscribeRequestProgress(executor.RequestExecuteCommand);
                };

                SetValue("Working");
                ProgressSlider.gameObject.SetActive(true);
                SetSlider(executor.GetExecutedRequestTraveledDistance(), executor.GetExecutedRequestDistance());

                StateText.gameObject.SetActive(true);
                StateText.text = executor.GetRequestDescription(executor.RequestExecuteCommand.GetRequest());
            }
            else
                OnRequestCompleted();

            // This runs after either branch, so it decides QueueText's final visibility even after
            // OnRequestCompleted hid it.
            SetQueueText(executor.RequestExecuteCommand ? 1 : 0);
        }

        public void SubscribeRequestProgress(PCLogisticRequestExecuteCommand command)
        {
            command.OnProgressEvent -= SetSlider;
            command.OnProgressEvent += SetSlider;
            command.OnCompletedEvent += OnRequestCompleted;
            command.OnCanceledEvent += OnRequestCompleted;
        }

        public void UnsubscribeRequestProgress(PCLogisticRequestExecuteCommand command)
        {
            command.OnProgressEvent -= SetSlider;
            command.OnCompletedEvent -= OnRequestCompleted;
            command.OnCanceledEvent -= OnRequestCompleted;
        }

        /// <summary>
        /// Matches events that pass a delivered amount and forwards them to the parameterless form.
        /// </summary>
        private void OnRequestCompleted(int deliveredAmount = 0)
        {
            OnRequestCompleted();
        }

        private void OnRequestCompleted()
        {
            SetValue("Idle");
            ProgressSlider.gameObject.SetActive(false);
            StateText.gameObject.SetActive(false);
            QueueText.gameObject.SetActive(false);

            CleanCallbacksAction?.Invoke();
        }

        private void SetQueueText(int queueAmount)
        {
            if (queueAmount ==  0)
            {
                QueueText.gameObject.SetActive(false);
                return;
            }

            // Example: 1 gives "1 request in queue", and 3 gives "3 requests in queue".
            string plural = queueAmount == 1 ? "request" : "requests";
            
            QueueText.gameObject.SetActive(true);
            QueueText.text = queueAmount.ToString( ) + " " + plural + " in queue";
        }

        private void SetSlider(int value, int maxValue)
        {
            // The maximum is set before the value because Unity's Slider clamps the value to its
            // range. With an old max of 10, setting value 15 first would leave 10 before max
            // became 20.
            ProgressSlider.maxValue = maxValue;
            ProgressSlider.value = value;
        }
    }
}
