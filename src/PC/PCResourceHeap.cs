using System.Collections.Generic;
using PC.Logistics;
using VM;

namespace PC
{
    /// <summary>
    /// A pile of one resource at a structure, up to its capacity, with the transport requests
    /// that take from it.
    /// </summary>
    public class PCResourceHeap : VMSerializableScriptableObject
    {
        public PCResource Resource { get; private set; }
        public int HeapAmount { get; private set; }
        public int Capacity { get; private set; }
        public List<PCLogisticRequest> Requests { get; } = new List<PCLogisticRequest>();

        public static PCResourceHeap Create(PCResource resource, int capacity)
        {
            var heap = CreateInstance<PCResourceHeap>();
            heap.name = resource ? resource.name : "Heap";
            heap.Resource = resource;
            heap.Capacity = capacity;
            return heap;
        }

        public int GetCapacity() => Capacity;

        /// <summary>
        /// Adds up to the free capacity; returns what was added.
        /// </summary>
        public int Add(int amount)
        {
            int added = Capacity > 0 ? System.Math.Min(amount, Capacity - HeapAmount) : amount;
            HeapAmount += added;
            return added;
        }

        public int Take(int amount)
        {
            int taken = System.Math.Min(amount, HeapAmount);
            HeapAmount -= taken;
            return taken;
        }

        /// <summary>
        /// The request being carried out from this heap: the first one, if any.
        /// </summary>
        public PCLogisticRequest GetCurrentlyExecutedRequest() => Requests.Count > 0 ? Requests[0] : null;
    }
}
