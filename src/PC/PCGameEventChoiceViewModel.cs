using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.GameEvents;
using UnityEngine;
using VM.MVVM;
using Zenject;

namespace PC
{
    /// <summary>
    /// View model of one choice of the event shown: the leader who suggests it, if any, and the
    /// tribes whose leaders support it; handed to its views whenever it is set.
    /// </summary>
    public class PCGameEventChoiceViewModel : MVVMGenericDefaultViewModel<PCGameEventChoiceAsset>
    {
        [Inject] private PCCitizenManager CitizenManager;

        [field: SerializeField] public PCGameEventViewModel EventViewModel { get; private set; }

        public event Action EventChoiceSuggestionStart;
        public event Action EventChoiceSuggestionEnd;

        public PCGameEventChoiceAsset EventChoiceAsset => Model;

        /// <summary>
        /// The first leader of an active tribe whose advice highlights this choice.
        /// </summary>
        public PCCitizenLeader SuggestionLeader => SupportingLeaders().FirstOrDefault();

        public Color SuggestionColor => SuggestionLeader ? SuggestionLeader.Tribe.MainColor : default;

        [MVVMBiding] public string Text => Model ? Model.Data.TextKey.GetTranslationFromId() : string.Empty;

        [MVVMBiding] public List<PCCitizenTribe> TribesSupportingThisChoice { get; private set; } = new List<PCCitizenTribe>();

        public override void Set(PCGameEventChoiceAsset model)
        {
            base.Set(model);
            this.SetViews();
        }

        /// <summary>
        /// Lists the tribes whose leaders support this choice, the given tribe first.
        /// </summary>
        public void SetLeaderTribesThatSupportThisChoice(PCCitizenTribe tribe)
        {
            TribesSupportingThisChoice = SupportingLeaders().Select(leader => leader.Tribe).Where(t => t != tribe).Prepend(tribe).ToList();
            NotifyPropertyChanged(nameof(TribesSupportingThisChoice));
        }

        /// <summary>
        /// Shows the suggestion once the event window has appeared, or hides it when no leader
        /// suggests this choice.
        /// </summary>
        public void ShowOnboardingEmblems()
        {
            if (SuggestionLeader)
            {
                EventChoiceSuggestionStart?.Invoke();
            }
            else
            {
                EventChoiceSuggestionEnd?.Invoke();
            }
        }

        private IEnumerable<PCCitizenLeader> SupportingLeaders()
        {
            var eventInstance = EventViewModel ? EventViewModel.Event : null;
            if (!Model || !eventInstance || !CitizenManager)
            {
                return Enumerable.Empty<PCCitizenLeader>();
            }
            return CitizenManager.GetActiveTribes()
                .Select(tribe => tribe.TribeLeader)
                .Where(leader => leader && leader.GetHighlightedChoices(eventInstance).Contains(Model));
        }
    }
}
