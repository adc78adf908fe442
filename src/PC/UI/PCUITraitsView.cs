/*
 * Forwards a traits view model's TraitsList to a single trait label; with a null model, the label
 * keeps its previous content.
 */
using UnityEngine;

using VM;
using VM.MVVM;

namespace PC.UI
{
    public class PCUITraitsView : PCUIView, IView<PCTraitsViewModel>
    {
        [SerializeField] private PCUITraitLabel TraitsView;

        private PCTraitsViewModel ViewModel;

        public void Set(PCTraitsViewModel viewModel)
        {
            ViewModel = viewModel;
            if (ViewModel == null)
                return;

            TraitsView.Set(ViewModel.TraitsList);
        }
    }
}
