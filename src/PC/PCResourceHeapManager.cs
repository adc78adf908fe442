/*
 * Builds one heap per resource in a resource set, with the same capacity for all. It then answers
 * lookups and per-heap listings over them.
 */
using System.Collections.Generic;
using System.Linq;
using VM;

namespace PC
{
    /// <summary>
    /// The heaps of a structure, one per resource it gives out.
    /// </summary>
    public class PCResourceHeapManager : VMSerializableScriptableObject
    {
        public List<PCResourceHeap> Heaps { get; } = new List<PCResourceHeap>();

        public static PCResourceHeapManager Create(PCResourceSet resources, int capacity)
        {
            var manager = CreateInstance<PCResourceHeapManager>();
            manager.name = "Heaps";
            // A missing set leaves the manager with no heaps, so GetHeap then always returns null.
            if (resources)
            {
                foreach (var resource in resources.ValueByResource.Keys)
                {
                    manager.Heaps.Add(PCResourceHeap.Create(resource, capacity));
                }
            }
            return manager;
        }

        /// <summary>
        /// Returns the first heap for the resource, or null if the structure gives out no such
        /// resource.
        /// </summary>
        public PCResourceHeap GetHeap(PCResource resource) => Heaps.FirstOrDefault(h => h.Resource == resource);

        /// <summary>
        /// These three lists follow the order of Heaps, so index i refers to the same heap in each
        /// of them.
        /// </summary>
        public List<int> GetAllHeapsAmounts() => Heaps.Select(h => h.HeapAmount).ToList();

        public List<int> GetAllHeapsCapacities() => Heaps.Select(h => h.GetCapacity()).ToList();

        public List<string> GetAllHeapsIDs() => Heaps.Select(h => h.Resource.GetId()).ToList();
    }
}
