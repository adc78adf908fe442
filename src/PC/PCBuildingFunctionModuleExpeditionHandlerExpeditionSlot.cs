/*
 * Runs one expedition of a building through its trip, driven by the handler's OnTick.
 * PrepareExpedition only raises a flag; at the next tick SetOut takes up to the mode's workforce
 * slots of the district's idle citizens, removes them from the district and starts a countdown of
 * the mode's production points. Each later tick counts down, and at zero the mode's resources are
 * added to their amounts, the members rejoin the district and the returned event fires with the
 * party size and the finds. Members doubles as the travel state, since IsOnTheWay is derived from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.ViewModels;
using VM;

namespace PC
{
    /// <summary>
    /// One expedition of a building: prepared, on its way, or back with what it found. A prepared
    /// expedition sets out at the next tick with the district's idle citizens, who leave the
    /// district until it comes back.
    /// </summary>
    public class PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot : VMSerializableScriptableObject
    {
        private PCBuildingFunctionExpedition Function;

        public bool IsPrepared { get; private set; }

        /// <summary>
        /// The citizens away on the expedition; none while it is at home.
        /// </summary>
        public List<PCCitizen> Members { get; } = new List<PCCitizen>();

        public bool IsOnTheWay => Members.Count > 0;

        public int TicksLeft { get; private set; }

        public event Action<PCExpeditionReturnModel> EventNonSerializedExpeditionReturned;

        private PCClusterCitizenManager District => Function.BuildingInstance.ClusterInfo.Cluster ? Function.BuildingInstance.ClusterInfo.Cluster.ClusterCitizenManager : null;

        public static PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot Create(PCBuildingFunctionExpedition function)
        {
            var slot = CreateInstance<PCBuildingFunctionModuleExpeditionHandlerExpeditionSlot>();
            slot.Function = function;
            return slot;
        }

        public void PrepareExpedition() => IsPrepared = true;

        public void CancelExpedition() => IsPrepared = false;

        public void OnTick()
        {
            // A flag raised while the party is away is not used for a second trip:
            // ReturnExpedition clears it when the party comes back.
            if (IsPrepared && !IsOnTheWay)
            {
                SetOut();
            }
            else if (IsOnTheWay && --TicksLeft <= 0)
            {
                // The whole resource set of the mode is added, however many citizens went.
                var found = Function.Function.Resources;
                foreach (var pair in found.ValueByResource)
                {
                    pair.Key.SetAmount(pair.Key.Amount + pair.Value);
                }
                var result = new PCExpeditionReturnModel(Members.Count, found);
                foreach (var citizen in Members)
                {
                    District.AddCitizen(citizen);
                }
                Members.Clear();
                ReturnExpedition(result);
            }
        }

        public void ReturnExpedition(PCExpeditionReturnModel result)
        {
            IsPrepared = false;
            EventNonSerializedExpeditionReturned?.Invoke(result);
        }

        private void SetOut()
        {
            IsPrepared = false;
            // With no district the preparation is simply dropped and nobody leaves.
            if (!District)
            {
                return;
            }
            // When the district has no idle citizens Members stays empty, so the slot never counts
            // as on the way and no return event follows.
            Members.AddRange(District.IdleCitizens.Take(Function.Function.GetWorkforceSlots()));
            foreach (var citizen in Members)
            {
                District.RemoveCitizen(citizen);
            }
            // With 2 production points the party comes back on the second tick after setting out.
            TicksLeft = Function.Function.GetProductionPoints();
        }
    }
}
