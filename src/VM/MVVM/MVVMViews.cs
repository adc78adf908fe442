using System.Collections.Generic;
using UnityEngine;

namespace VM.MVVM
{
    /// <summary>
    /// Hands a view model to its views: the <see cref="IView{TViewModel}"/> components on its
    /// object and below it.
    /// </summary>
    public static class MVVMViews
    {
        private static readonly HashSet<Component> ViewModelsBeingHanded = new HashSet<Component>();

        /// <summary>
        /// Inactive views get the view model too, so they show it when they appear. A view that
        /// sets the view model again while being handed it is not handed it a second time.
        /// </summary>
        public static void SetViews<TViewModel>(this TViewModel viewModel) where TViewModel : Component
        {
            if (!ViewModelsBeingHanded.Add(viewModel))
            {
                return;
            }
            try
            {
                foreach (var view in viewModel.GetComponentsInChildren<IView<TViewModel>>(true))
                {
                    view.Set(viewModel);
                }
            }
            finally
            {
                ViewModelsBeingHanded.Remove(viewModel);
            }
        }
    }
}
