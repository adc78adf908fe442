using System.Collections.Generic;
using System.Linq;
using PC.Logistics;
using UnityEngine;
using Zenject;

namespace PC.Buildings
{
    /// <summary>
    /// The scavenge areas, read from data/ for how much a carrier brings back from a trip, the
    /// buildings to look for deposits in and the telemetry name of a new area. Each logistic tick
    /// the areas work out their workers and warnings again.
    /// </summary>
    public class PCDepositGroupManager : PCManagerWithState<PCDepositGroupManagerState>, ITimeClient
    {
        public PCBuildingManager BuildingManager;
        public PCLogisticManager LogisticManager;

        /// <summary>
        /// How much of each resource a carrier brings back from one trip to a deposit.
        /// </summary>
        public int ScavengeAmountPerTrip = 1;
        public string ScavengeTelemetryEventName;

        [Inject] private ITimeManager TimeManager;

        public List<IDepositGroup> Groups => GetState().Groups;

        /// <summary>
        /// Sets up a new game: no scavenge areas; they are refreshed on the logistic ticks.
        /// </summary>
        public void SetUpNewGame()
        {
            foreach (var group in Groups.ToList())
            {
                group.Dispose();
            }
            ResetState();
            TimeManager.UnregisterClient(this);
            TimeManager.RegisterClient(this, LogisticManager ? LogisticManager.TicksPerLogisticTick : 1);
        }

        /// <summary>
        /// Drops the areas that are gone.
        /// </summary>
        public void ClearNullGroups() => Groups.RemoveAll(g => g == null || (g is Object o && !o));

        /// <summary>
        /// Whether some area holding the deposit may be served by the receiver: the deposit is in
        /// an area whose requests the receiver reaches.
        /// </summary>
        public bool AnyGroupMeetsRequestReceiverRequirements(PCResourceDepositInstance deposit, PCLogisticRequestReceiver receiver)
        {
            return deposit && receiver && Groups.OfType<PCDepositGroup>().Any(g => g && g.SelectedBuildings.Any(b => b && b.GetStructureInstance() && b.GetStructureInstance().GetResourceDepositInstance() == deposit)
                                                                                && receiver.IsInRange(g.LogisticPoint) && g.Requests.Any(r => receiver.MeetsConstrain(r.Constrain)));
        }

        public void OnTick(int tickFrequency)
        {
            ClearNullGroups();
            foreach (var group in Groups.OfType<PCDepositGroup>().ToList())
            {
                group.Refresh();
            }
        }
    }
}
