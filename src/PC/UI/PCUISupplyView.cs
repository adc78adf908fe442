/*
 * Fills a row of request-state labels from a list of supplies, pairing supplies with labels by
 * position. When a supply is already executing a request, that request is mapped to the supply's
 * label and its state is applied. When a supply has no request, the view subscribes to its
 * EventNonSerializedRequestAdded, and a reported request lays the whole list out again.
 * SetupSupplyContext(manager) resets the state and must come before the parameterless form. Clear
 * detaches the supply handlers and empties both collections.
 */
using System.Collections.Generic;

using PC.Logistics;

using Sirenix.Utilities;

using UnityEngine;

namespace PC.UI
{
    public class PCUISupplyView : PCUISupplyHeapBaseView
    {
        /// <summary>
        /// Maps each executing request to the label it is shown on. OnRequestAdded looks labels up
        /// here, so a request has to be added to this map before that call.
        /// </summary>
        Dictionary<PCLogisticRequest, PCUIResourceRequestStateLabel> LabelsByRequests = new Dictionary<PCLogisticRequest, PCUIResourceRequestStateLabel>();

        // The list of supplies whose labels we're displaying. Example:
        // a task's input/required can be associated with a building supply
        // different from the name of the building containing the task's
        // building module.
        List<PCResourceSupply> Supplies = new List<PCResourceSupply>();

        public void SetupSupplyContext(PCResourceSupplyManager manager)
        {
            LabelsByRequests.Clear();
            Supplies.Clear();
            Supplies.AddRange(manager.Supplies);
            SetupSupplyContext();
        }

        public void SetupSupplyContext()
        {
            var index = 0;

            foreach (var supply in Supplies)
            {
                // Labels must have at least as many entries as Supplies, or this index runs past
                // the end.
                var label = Labels[index];
                if (supply.TryGetExecutingRequest(out PCLogisticRequestResource supplyRequest))
                {
                    // A request that is already mapped keeps its first label.
                    if (!LabelsByRequests.ContainsKey(supplyRequest))
                        LabelsByRequests.Add(supplyRequest, label);

                    OnRequestAdded(supplyRequest, label);
                    ResetOnRequestStateChangedWithState(supplyRequest);
                }
                else
                {
                    // Removing before adding keeps a single subscription when the layout is
                    // rebuilt repeatedly.
                    supply.EventNonSerializedRequestAdded -= RequestAdded;
                    supply.EventNonSerializedRequestAdded += RequestAdded;
                }

                index++;
            }

            this.Deactivate(Labels, index);
        }

        public void SetRequestLabel(PCLogisticRequest request, int index = 0)
        {
            // Dictionary.Add throws if the request is already mapped.
            LabelsByRequests.Add(request, Labels[index]);
            var Label = LabelsByRequests[request];
        }

        public void RequestAdded(PCLogisticRequest request)
        {
            // The argument is ignored; every supply is laid out again from the start.
            SetupSupplyContext();
        }

        public void OnRequestAdded(PCLogisticRequest request, PCUIResourceRequestStateLabel label)
        {
            // Only a Locked request gets a progress bar. Any other state hides the slider on the
            // label mapped to the request.
            if (request.State == ELogisticRequestState.Locked)
                SetupProgressBar(request);
            else
                LabelsByRequests[request].HideSlider();
        }

        private void ResetOnRequestStateChangedWithState(PCLogisticRequestResource supplyRequest)
        {
            var label = LabelsByRequests[supplyRequest];
        }

        public void SetupProgressBar(PCLogisticRequest request)
        {
            if (!LabelsByRequests.ContainsKey(request))
            {
                ClearRequest(request);
                return;
            }

            var label = LabelsByRequests[request];
        }

        public void HideProgressBar(PCLogisticRequest request)
        {
        }

        public override void Clear()
        {
            base.Clear();
            ClearRequests();
            ClearSupplies();
        }

        public void ClearRequests()
        {
            // ClearRequest runs for each mapped request before the map is emptied.
            LabelsByRequests.Keys.ForEach(ClearRequest);

            LabelsByRequests.Clear();
        }

        public void ClearRequest(PCLogisticRequest request)
        {
        }

        public void ClearSupplies()
        {
            // Detaching first stops these supplies from calling RequestAdded on this view after
            // the list is emptied.
            foreach (var supply in Supplies)
                supply.EventNonSerializedRequestAdded -= RequestAdded;

            Supplies.Clear();
        }
    }
}
