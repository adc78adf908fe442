using System;
using System.Collections.Generic;
using PC.Citizens;
using VM;

namespace PC
{
    /// <summary>
    /// The places citizens use at a structure (a service's visitors, a workplace's users): who
    /// is on the way and who is there, up to the slots; raises its events as they come and go.
    /// </summary>
    public class PCStructureContentUsageSlots : VMSerializableScriptableObject
    {
        public int SlotsCount { get; private set; }
        public List<PCCitizen> ActiveUsers { get; } = new List<PCCitizen>();
        public List<PCCitizen> IncomingUsers { get; } = new List<PCCitizen>();

        /// <summary>
        /// The structure content users walk to.
        /// </summary>
        public PCStructureContent LogisticPointProvider { get; private set; }

        public bool HasLogisticPointProvider => LogisticPointProvider;

        public event Action<PCStructureContentUsageSlots, PCCitizen> EventNonSerializedUserAddedAsIncoming;
        public event Action<PCStructureContentUsageSlots, PCCitizen> EventUserAddedAsActive;
        public event Action<PCStructureContentUsageSlots, PCCitizen> EventUserRemoved;
        public event Action<PCStructureContentUsageSlots> EventNonSerializedAllUsersRemoved;

        public static PCStructureContentUsageSlots Create(PCStructureContent provider, int slots)
        {
            var usageSlots = CreateInstance<PCStructureContentUsageSlots>();
            usageSlots.name = "UsageSlots";
            usageSlots.LogisticPointProvider = provider;
            usageSlots.SlotsCount = slots;
            return usageSlots;
        }

        public bool HasFreeSlot() => ActiveUsers.Count + IncomingUsers.Count < SlotsCount;

        public bool ContainsActiveUser(PCCitizen citizen) => ActiveUsers.Contains(citizen);

        public bool ContainsIncomingUser(PCCitizen citizen) => IncomingUsers.Contains(citizen);

        /// <summary>
        /// A citizen sets out to use a place; false when none is free.
        /// </summary>
        public bool AddIncomingUser(PCCitizen citizen)
        {
            if (!HasFreeSlot() || ContainsIncomingUser(citizen) || ContainsActiveUser(citizen))
            {
                return false;
            }
            IncomingUsers.Add(citizen);
            EventNonSerializedUserAddedAsIncoming?.Invoke(this, citizen);
            return true;
        }

        /// <summary>
        /// A citizen arrived and uses its place.
        /// </summary>
        public void SetUserActive(PCCitizen citizen)
        {
            if (ContainsActiveUser(citizen))
            {
                return;
            }
            IncomingUsers.Remove(citizen);
            ActiveUsers.Add(citizen);
            EventUserAddedAsActive?.Invoke(this, citizen);
        }

        public void RemoveUser(PCCitizen citizen)
        {
            if (ActiveUsers.Remove(citizen) | IncomingUsers.Remove(citizen))
            {
                EventUserRemoved?.Invoke(this, citizen);
            }
        }

        public void RemoveAllUsers()
        {
            ActiveUsers.Clear();
            IncomingUsers.Clear();
            EventNonSerializedAllUsersRemoved?.Invoke(this);
        }
    }
}
