using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VM;
using Zenject;

namespace PC
{
    /// <summary>
    /// A set of resources with amounts: a cost, products, a stock snapshot.
    /// </summary>
    public class PCResourceSet : VMSerializableScriptableObject
    {
        public class Factory : PlaceholderFactory<PCResourceSet> { }

        public ValueByResourceData ValueByResource { get; private set; } = new ValueByResourceData();

        public int TotalAmount => ValueByResource.TotalAmount;

        public event System.Action<PCResource, int> EventResourceValueChanged;

        public static PCResourceSet Create(ValueByResourceData values = null)
        {
            var set = CreateInstance<PCResourceSet>();
            set.name = "ResourceSet";
            set.SetValueByResourceData(values);
            return set;
        }

        /// <summary>
        /// A set of the resources named by id in data/, with their amounts.
        /// </summary>
        public static PCResourceSet Create(PCResourceManager resourceManager, Dictionary<string, int> amountsById)
        {
            var set = Create();
            if (amountsById != null && resourceManager)
            {
                foreach (var pair in amountsById)
                {
                    if (resourceManager.TryGetResource(pair.Key, out var resource))
                    {
                        set.AddResource(resource, pair.Value);
                    }
                }
            }
            return set;
        }

        public void AddResource(PCResource resource, int amount)
        {
            ValueByResource.TryGetValue(resource, out int value);
            SetResourceValue(resource, value + amount);
        }

        /// <summary>
        /// Sets the amount of the resource and tells the listeners by how much it changed.
        /// </summary>
        public void SetResourceValue(PCResource resource, int value)
        {
            ValueByResource.TryGetValue(resource, out int old);
            ValueByResource[resource] = value;
            if (old != value)
            {
                EventResourceValueChanged?.Invoke(resource, value - old);
            }
        }

        public bool HasAnyHumans() => ValueByResource.Any(p => p.Key.IsHumanTypeResource() && p.Value > 0);

        /// <summary>
        /// Whether it holds nothing, or nothing of one of its resources.
        /// </summary>
        public bool IsEmptyOrHasEmptyResources() => IsEmpty() || ValueByResource.Any(p => p.Value <= 0);

        public void AddFromAnother(PCResourceSet other)
        {
            if (other)
            {
                ValueByResource.AddFromAnother(other.ValueByResource);
            }
        }

        public void ClearSet() => ValueByResource.Clear();

        public bool ContainsResource(string id) => ValueByResource.Keys.Any(r => r.GetId() == id);

        public bool ContainsResource(PCResource resource) => resource && ValueByResource.ContainsKey(resource);

        public PCResource[] GetResourcesArray() => ValueByResource.Keys.ToArray();

        /// <summary>
        /// A copy of the amounts, to sum or compare without changing this set.
        /// </summary>
        public ValueByResourceData GetValueByResourceData()
        {
            var copy = new ValueByResourceData();
            copy.AddFromAnother(ValueByResource);
            return copy;
        }

        public void SetValueByResourceData(ValueByResourceData values)
        {
            ValueByResource.Clear();
            ValueByResource.AddFromAnother(values);
        }

        public bool IsEmpty() => ValueByResource.All(p => p.Value == 0);

        public int TryGetResourceValueById(string id) => ValueByResource.Where(p => p.Key.GetId() == id).Sum(p => p.Value);
    }
}
