using System.Collections.Generic;
using PC.Citizens;
using PC.Laws;
using VM.MVVM;
using Zenject;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one law: its parent laws and, for an instant law (one whose establishment
    /// starts a cooldown), how long it lasts in days and how much of its cooldown is left.
    /// </summary>
    public class PCLawViewModel : MVVMGenericDefaultViewModel<PCLaw>
    {
        [Inject] private PCLawManager LawManager;
        [Inject] private PCCitizenManager CitizenManager;

        public PCLaw Law => Model;

        public List<PCLaw> ParentLaws
        {
            get
            {
                var parentLaws = new List<PCLaw>();
                if (Model && LawManager)
                {
                    foreach (var parentLawId in Model.Asset.Data.ParentLaws)
                    {
                        if (LawManager.TryGetLawById(parentLawId, out var parentLaw))
                        {
                            parentLaws.Add(parentLaw);
                        }
                    }
                }
                return parentLaws;
            }
        }

        public bool IsInstant => Model && Model.Asset.Data.CooldownTicks > 0;

        /// <summary>
        /// The cooldown in days of the citizens' schedule (0 without a law or a schedule).
        /// </summary>
        public float LawDurationInDaysFloat
        {
            get
            {
                int dayTicks = CitizenManager ? CitizenManager.ScheduleManager.CycleTicks : 0;
                return Model && dayTicks > 0 ? Model.Asset.Data.CooldownTicks / (float)dayTicks : 0f;
            }
        }

        /// <summary>
        /// The part of the law's cooldown still running, from 1 just after it was established to 0;
        /// NaN for a law without a cooldown.
        /// </summary>
        public float InstantLawCooldown => Model && LawManager ? LawManager.GetState().Cooldown / (float)Model.Asset.Data.CooldownTicks : float.NaN;
    }
}
