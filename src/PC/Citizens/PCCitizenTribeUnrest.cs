using System.Linq;
using PC.Citizens.Needs;

namespace PC.Citizens
{
    /// <summary>
    /// A tribe's unrest: the share of its citizens, 0 to 100, that have a problem status,
    /// recalculated when asked after its citizens' statuses changed.
    /// </summary>
    public class PCCitizenTribeUnrest
    {
        private readonly PCCitizenTribe Tribe;
        private bool RecalculateRequested = true;

        public float Unrest { get; private set; }

        public PCCitizenTribeUnrest(PCCitizenTribe tribe)
        {
            Tribe = tribe;
        }

        public void RequestRecalculate() => RecalculateRequested = true;

        public void ExecuteRecalculateUnrestIfRequested()
        {
            if (!RecalculateRequested)
            {
                return;
            }
            RecalculateRequested = false;
            int count = Tribe.Citizens.Count;
            int unhappy = Tribe.Citizens.Count(c => c.StatusManager.Statuses.Any(s => s.Data.Tier != PCDataCitizenStatusesTuple.ETier.Positive));
            Unrest = count == 0 ? 0f : 100f * unhappy / count;
        }
    }
}
