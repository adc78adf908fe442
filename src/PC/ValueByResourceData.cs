using System;
using System.Collections.Generic;
using System.Linq;

namespace PC
{
    /// <summary>
    /// Amounts by resource, summed and compared when costs are worked out (a preview's cost, a
    /// buffer of several previews' costs).
    /// </summary>
    public class ValueByResourceData : Dictionary<PCResource, int>
    {
        /// <summary>
        /// Adds the other amounts times the multiplier; with onlyExisting, only to resources already held.
        /// </summary>
        public void AddFromAnother(ValueByResourceData other, float multiplier = 1f, bool onlyExisting = false, Action<PCResource, int> onChanged = null)
        {
            if (other == null)
            {
                return;
            }
            foreach (var pair in other.ToList())
            {
                if (onlyExisting && !ContainsKey(pair.Key))
                {
                    continue;
                }
                TryGetValue(pair.Key, out int value);
                this[pair.Key] = value + (int)(pair.Value * multiplier);
                onChanged?.Invoke(pair.Key, this[pair.Key]);
            }
        }

        /// <summary>
        /// Takes the other amounts times the multiplier away from the resources held.
        /// </summary>
        public void SubFromAnother(ValueByResourceData other, float multiplier = 1f, Action<PCResource, int> onChanged = null)
        {
            if (other == null)
            {
                return;
            }
            foreach (var pair in other.ToList())
            {
                if (TryGetValue(pair.Key, out int value))
                {
                    this[pair.Key] = value - (int)(pair.Value * multiplier);
                    onChanged?.Invoke(pair.Key, this[pair.Key]);
                }
            }
        }

        public bool ContainsResource(PCResource resource) => resource && ContainsKey(resource);

        public void RemoveResource(PCResource resource) => Remove(resource);

        /// <summary>
        /// Drops the resources at zero, and with includeNegative those below zero too.
        /// </summary>
        public void RemoveAllEmpty(bool includeNegative = true, Action<PCResource> onRemoved = null)
        {
            foreach (var pair in this.Where(p => p.Value == 0 || (includeNegative && p.Value < 0)).ToList())
            {
                Remove(pair.Key);
                onRemoved?.Invoke(pair.Key);
            }
        }

        public int TotalAmount => Values.Sum();
    }
}
