/*
 * Shows trait icons for a tribe. The icons cover the tribe's own traits plus its current leader's
 * traits that are activated, have no parent and are not hidden from the summary, with duplicates
 * removed. Icons are pooled: the serialized list seeds the pool, extra icons are cloned from the
 * first one, and unused icons are deactivated. Changing the leader selection, or enabling or
 * disabling that selection view, refreshes the view for the last tribe shown.
 */
using System.Collections.Generic;
using System.Linq;

using PC.Citizens;
using PC.Traits;
using PC.ViewModels;

using VM.MVVM;

namespace PC.UI
{
    public class PCUITribeViewTraitsView : PCUIView, IView<PCCitizenTribeViewModel>
    {
        [UnityEngine.SerializeField] private List<PCUITribeTraitIcon> TraitIcons = new List<PCUITribeTraitIcon>();
        [UnityEngine.SerializeField] private PCCitizenTribe Tribe;

        [UnityEngine.SerializeField] private PCUITribeWindow TribeWindow;

        public void Initialize(PCUITribeWindow tribeWindow)
        {
            this.TribeWindow = tribeWindow;

            this.TribeWindow.LeaderSelect.EventLeaderSelectionChanged += OnLeaderSelectionChanged;
            this.TribeWindow.LeaderSelect.EventViewEnabled += OnLeaderSelectionChanged;
            this.TribeWindow.LeaderSelect.EventViewDisabled += OnLeaderSelectionChanged;
        }

        public void Set(PCCitizenTribeViewModel viewModel)
        {
            Refresh(viewModel.Tribe);
        }

        public void Refresh(PCCitizenTribe tribe)
        {
            this.Tribe = tribe;

            //Current Leader Traits
            var leaderTraits = Tribe.TribeLeader.GetTraits().Where(t => !t.HasParent() && t.IsActivated && !t.HideInTribeSummary);
            // Distinct relies on PCTraitInstance equality, so a trait held by both tribe and
            // leader shows once only if both sources yield equal instances.
            var allTraits = Tribe.GetOwnTraits().Where(t => !t.HasParent() && t.IsActivated && !t.HideInTribeSummary).Concat(leaderTraits).Distinct();

            int index = 0;
            PCCitizenLeader selectedLeader = this.TribeWindow.GetSelectedLeaderCandidate();

            foreach (PCTraitInstance trait in allTraits)
            {
                PCUITribeTraitIcon trait_icon = null;

                // The first serialized icon serves as the template: clones are parented under its
                // parent so they join the same layout.
                if (index >= TraitIcons.Count)
                {
                    trait_icon = UnityEngine.Object.Instantiate(TraitIcons[0]);
                    trait_icon.gameObject.SetupUI(TraitIcons[0].transform.parent);

                    TraitIcons.Add(trait_icon);
                }
                else
                {
                    trait_icon = TraitIcons[index];
                }

                // A trait is highlighted only while a leader candidate is selected and the trait's
                // ID appears in neither the tribe's nor that candidate's TraitsList.
                bool shouldHighlight = !selectedLeader.SafeIsUnityNull() && !Tribe.TraitsList.Contains(trait.ID) && !selectedLeader.TraitsList.Contains(trait.ID);
                trait_icon.Setup(trait, shouldHighlight);

                index++;
            }


            // Icons from index onward, left over from a tribe with more traits, are deactivated.
            this.Deactivate(TraitIcons, index);
        }

        private void OnLeaderSelectionChanged()
        {
            // Skips the refresh while no tribe has been set.
            if (!Tribe.SafeIsUnityNull())
            {
                Refresh(Tribe);
            }
        }

        public void ClearCallbacks()
        {
            
        }
    }

}
