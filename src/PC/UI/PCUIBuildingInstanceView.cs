using PC.ViewModels;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// The part of the building details panel about the structure it shows: each time the panel
    /// refreshes, the structure, its building instance and that instance's functions and modules
    /// are handed to the views and view models that show them, and a view with nothing to show is
    /// hidden.
    /// </summary>
    public class PCUIBuildingInstanceView : MonoBehaviour
    {
        [SerializeField] private PCUIBuildingDetailsView MainView;
        [SerializeField] private PCUIBuildingActivityConstructionView ConstructionView;
        [SerializeField] private PCBuildingDeconstructViewModel DeconstructViewModel;

        [Inject]
        public void Initialize()
        {
            MainView.EventRefresh += Refresh;
        }

        /// <summary>
        /// While the panel shows a building or road chosen on the toolbar, no structure is shown.
        /// </summary>
        private void Refresh(PCStructureInstance _)
        {
            var structure = MainView.CurrentObject is IBuildableArchetype ? null : MainView.CurrentStructureInstance;
            var content = structure ? structure.GetStructureContent() : null;
            var buildingInstance = content as PCBuildingInstance;

            SetShown(ConstructionView, content is PCConstructionProductionCycleCommand || content is PCDeconstructionProductionCycleCommand);
            SetViewModel(DeconstructViewModel, buildingInstance && buildingInstance.IsStructureInteractable ? buildingInstance : null);
        }

        private static void SetShown(PCUIView view, bool shown)
        {
            if (shown)
            {
                view.Show();
            }
            else
            {
                view.Hide();
            }
        }

        /// <summary>
        /// Sets the view model when there is a model for it; its object shows only then.
        /// </summary>
        private static void SetViewModel<TModel>(VM.MVVM.MVVMGenericViewModel<TModel> viewModel, TModel model) where TModel : class
        {
            viewModel.gameObject.SetActive(model != null);
            if (model != null)
            {
                viewModel.Set(model);
            }
        }
    }
}
