using System;
using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using VM;

namespace PC
{
    /// <summary>
    /// What a structure holds of one resource it needs (materials of a construction, a
    /// producer's inputs), up to its capacity, with the transport requests bringing more.
    /// </summary>
    public class PCResourceSupply : VMSerializableScriptableObject
    {
        public PCResource Resource { get; private set; }
        public int Amount { get; private set; }
        public int Capacity { get; private set; }

        public int SupplyAmount => Amount;

        private readonly List<PCLogisticRequestResource> Requests = new List<PCLogisticRequestResource>();
        private readonly Dictionary<PCLogisticRequestResource, int> AmountsByRequest = new Dictionary<PCLogisticRequestResource, int>();

        public event Action<PCLogisticRequest> EventNonSerializedRequestAdded;

        public static PCResourceSupply Create(PCResource resource, int capacity)
        {
            var supply = CreateInstance<PCResourceSupply>();
            supply.name = resource ? resource.name : "Supply";
            supply.Resource = resource;
            supply.Capacity = capacity;
            return supply;
        }

        public void AddRequest(PCLogisticRequestResource request, int amount)
        {
            Requests.Add(request);
            AmountsByRequest[request] = amount;
            EventNonSerializedRequestAdded?.Invoke(request as PCLogisticRequest);
        }

        /// <summary>
        /// A delivery arrived: its amount is held and its request ends.
        /// </summary>
        public void Deliver(PCLogisticRequestResource request)
        {
            if (AmountsByRequest.TryGetValue(request, out int amount))
            {
                Add(amount);
                AmountsByRequest.Remove(request);
                Requests.Remove(request);
            }
        }

        public void Add(int amount) => Amount = Math.Min(Capacity, Amount + amount);

        public int Take(int amount)
        {
            int taken = Math.Min(amount, Amount);
            Amount -= taken;
            return taken;
        }

        /// <summary>
        /// The amount on its way in.
        /// </summary>
        public int CalculateExecutingAmount() => AmountsByRequest.Values.Sum();

        public bool TryGetExecutingRequest(out PCLogisticRequestResource request)
        {
            request = Requests.FirstOrDefault();
            return request != null;
        }
    }
}
