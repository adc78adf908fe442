using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// The priority the player gives a structure's requests, from 0 up to the highest level; the
    /// copy button gives every priority of the same group (e.g. the same building) this value.
    /// </summary>
    public class PCLogisticPriority : ScriptableObject
    {
        private static readonly List<PCLogisticPriority> Priorities = new List<PCLogisticPriority>();

        private object Group;
        private int DefaultPriority;
        private int MaxPriority;
        private int Priority;

        public event Action<PCLogisticPriority> EventPriorityChanged;

        public static PCLogisticPriority Create(object group, int defaultPriority, int maxPriority)
        {
            var priority = CreateInstance<PCLogisticPriority>();
            priority.name = "Priority";
            priority.Group = group;
            priority.DefaultPriority = defaultPriority;
            priority.MaxPriority = maxPriority;
            priority.Priority = defaultPriority;
            Priorities.Add(priority);
            return priority;
        }

        /// <summary>
        /// The priority; with <paramref name="relative"/>, how far it is from the default one.
        /// </summary>
        public int GetPriority(bool relative = false) => relative ? Priority - DefaultPriority : Priority;

        /// <summary>
        /// Whether the priority is the highest one (measured from the default with
        /// <paramref name="relative"/>, as <see cref="GetPriority"/> is).
        /// </summary>
        public bool IsVeryHighPriority(bool relative = false) => GetPriority(relative) >= (relative ? MaxPriority - DefaultPriority : MaxPriority);

        public void SetPriority(int priority)
        {
            priority = Mathf.Clamp(priority, 0, MaxPriority);
            if (priority != Priority)
            {
                Priority = priority;
                EventPriorityChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Gives every other priority of the same group this one's value.
        /// </summary>
        public void PropagatePriority()
        {
            Priorities.RemoveAll(p => !p);
            foreach (var other in Priorities.Where(p => p != this && Equals(p.Group, Group)).ToList())
            {
                other.SetPriority(Priority);
            }
        }

        /// <summary>
        /// Takes the priority out of the groups; its structure is gone.
        /// </summary>
        public void Dispose()
        {
            Priorities.Remove(this);
            Destroy(this);
        }
    }
}
