/*
 * Matches a manager's resource heaps by index to the base view's status labels. For each shown
 * heap with a request in progress, it records which label belongs to that heap's first request.
 * The shared index stops when the heaps or the labels run out and is then handed to Deactivate
 * with the labels.
 */
using System.Collections.Generic;
using PC.Logistics;

namespace PC.UI
{
    public class PCUIHeapView : PCUISupplyHeapBaseView
    {
        private Dictionary<PCLogisticRequest, PCUIResourceRequestStateLabel> LabelsByRequests = new Dictionary<PCLogisticRequest, PCUIResourceRequestStateLabel>();

        public void SetupHeapContext(PCResourceHeapManager manager)
        {
            int currentLabelIndex = 0;
            LabelsByRequests.Clear();
            // This stays null without a building, which makes isHiddenFunctionHeap false.
            PCResourceSet productionFunctionResource = null;
            if (BuildingInstance && BuildingInstance.Building)
            {
                productionFunctionResource = BuildingInstance.Building.GetFunction().Resources;
            }            
            if (manager.Heaps.Count > 0)
            {
                // The index lives outside the loop so its final value reaches Deactivate: five
                // labels and three heaps stop at 3, and no heaps give 0.
                for (;
                     currentLabelIndex < Labels.Count;
                     currentLabelIndex++)
                {
                    PCResourceHeap heap = manager.Heaps.Count > currentLabelIndex ? manager.Heaps[currentLabelIndex] : null;

                    if (heap == null)
                    {
                        break;
                    }
                    // resource with 0 content in stockpiles are active only if they are part of function recipe
                    bool isHiddenFunctionHeap = productionFunctionResource != null &&
                                                !productionFunctionResource.IsEmpty() &&
                                                productionFunctionResource.ContainsResource(heap.Resource.GetId());
                    // A heap is shown when there is no building, when it holds something, or when
                    // its resource is among the function's resources; an empty heap outside them
                    // is skipped but still uses up its label index.
                    if (!BuildingInstance || heap.HeapAmount != 0 || isHiddenFunctionHeap)
                    {
                        // skip when heap is stockpile (no building) yet it has no capacity for display
                        if (!(BuildingInstance == null && heap.GetCapacity() == 0))
                        {
                            PCUIResourceRequestStateLabel label =
                                Labels[currentLabelIndex];
                            if (heap.GetCurrentlyExecutedRequest())
                            {
                                LabelsByRequests.Add(heap.Requests[0], label);
                                heap.GetCurrentlyExecutedRequest();
                            }
                        }
                    }
                }
            }
            this.Deactivate(Labels, currentLabelIndex);
        }
        
        public override void Clear()
        {
            base.Clear();
            LabelsByRequests.Clear();
        }
    }
}
