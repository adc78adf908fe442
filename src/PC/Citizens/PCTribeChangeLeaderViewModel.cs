using System.Collections.Generic;
using VM.MVVM;

namespace PC.Citizens
{
    /// <summary>
    /// View model of the leader change: the tribe, the leaders it can choose from (its current
    /// leader among them) and the candidate picked on the carousel.
    /// </summary>
    public class PCTribeChangeLeaderViewModel : MVVMGenericDefaultViewModel<PCCitizenTribe>
    {
        public PCCitizenTribe Tribe => Model;

        [MVVMBiding] public List<PCCitizenLeader> LeaderCandidates { get; private set; } = new List<PCCitizenLeader>();

        public PCCitizenLeader CandidateSelectedOnCarousel { get; set; }

        public override void Set(PCCitizenTribe model)
        {
            LeaderCandidates = model ? model.TribeLeaderManager.GetLeadersPool(true) : new List<PCCitizenLeader>();
            if (!LeaderCandidates.Contains(CandidateSelectedOnCarousel))
            {
                CandidateSelectedOnCarousel = null;
            }
            base.Set(model);
        }

        public bool IsVMSet() => IsSet && Model;
    }
}
