/*
 * Fills a pool of trait icons from a leader's trait list, coloring each icon and label with its
 * trait's color; Set forwards the view model's leader to Refresh.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PC.Citizens;
using PC.Traits;
using PC.ViewModels;
using PC;
using VM.MVVM;

namespace PC.UI
{
    public class PCUITribeViewLeaderTraitsView : PCUIView, IView<PCCitizenTribeLeaderViewModel>
    {
        [SerializeField]
        PCCitizenLeader Leader;
        
        [SerializeField]
        List<PCUITribeTraitIcon> TraitLabels = new List<PCUITribeTraitIcon>();
        
        public void Set(PCCitizenTribeLeaderViewModel viewModel)
        {
            Refresh(viewModel.Leader);
        }

        public void Refresh(PCCitizenLeader leader)
        {
            Leader = leader;
            List<PCTraitInstance> traits = Leader.GetTraits();
            
            int traitCount = 0;
            foreach (PCTraitInstance trait in traits)
            {
	            PCUITribeTraitIcon traitIcon = null;
                // When traits outnumber icons, the first icon is cloned under its parent and kept
                // in the pool for later refreshes, so the list needs at least one icon. With 5
                // traits and 3 icons, icons 0 to 2 are reused and two clones are added.
                if (traitCount >= TraitLabels.Count)
                {
	                traitIcon = GameObject.Instantiate(TraitLabels[0]);
	                traitIcon.gameObject.SetupUI(TraitLabels[0].transform.parent);
	                TraitLabels.Add(traitIcon);
                }
                else
                {
	                traitIcon = TraitLabels[traitCount];
                }
                traitIcon.Setup(trait);
                traitIcon.SetIconColor(trait.Color);
                traitIcon.SetLabelColor(trait.Color);
                traitCount++;
            }
            // Deactivate receives the pool and the number of icons filled this pass, which equals
            // the trait count.
            Deactivate(TraitLabels, traitCount);
        }
    }
}
