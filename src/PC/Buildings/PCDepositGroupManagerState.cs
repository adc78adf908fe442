/*
 * Holds the deposit groups and raises an event after each add, and after each remove that found
 * the group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.Buildings
{
    /// <summary>
    /// The scavenge areas, with the events of their coming and going.
    /// </summary>
    public class PCDepositGroupManagerState : ScriptableObject
    {
        public List<IDepositGroup> Groups { get; } = new List<IDepositGroup>();

        public event Action<IDepositGroup> EventGroupAdded;
        public event Action<IDepositGroup> EventGroupRemoved;

        public void AddGroup(IDepositGroup group)
        {
            // Duplicates are not checked, so adding a group twice lists it twice and raises two
            // added events.
            Groups.Add(group);
            EventGroupAdded?.Invoke(group);
        }

        public void RemoveGroup(IDepositGroup group)
        {
            if (Groups.Remove(group))
            {
                EventGroupRemoved?.Invoke(group);
            }
        }
    }
}
