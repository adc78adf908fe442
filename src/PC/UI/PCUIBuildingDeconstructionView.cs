/*
 * Binds a deconstruction view model's building and, while bound, shows that building's distance
 * line when the pointer enters the demount button. Set swaps the binding, and leaving the button
 * clears the line. Disabling or destroying the view removes the hover handlers and drops the
 * references.
 */
using PC;
using PC.Citizens;
using VM.MVVM;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIBuildingDeconstructionView : PCUIView, IView<PCBuildingDeconstructViewModel>
    {
        [Inject] private PCBuildingManager BuildingManager;

        private PCBuildingInstance BuildingInstance;
        private PCBuildingDeconstructViewModel Model;

        [SerializeField] private PCUIBasicButton DemountButton;

        public void Set(PCBuildingDeconstructViewModel viewModel)
        {
            TryBindToBuildingInstance(viewModel);
        }

        private void OnDemountButtonPointerEnterAction(PCUIView view)
        {
            // No line is drawn without a bound building or when its structure is not interactable.
            if (BuildingInstance == null || !BuildingInstance.IsStructureInteractable)
                return;
            
            BuildingManager.ChooseBuildingToVisualizeDistanceLine(BuildingInstance);
        }

        private void OnButtonPointerExitAction(PCUIView view)
        {
            // Passing null clears the chosen building whatever is bound.
            BuildingManager.ChooseBuildingToVisualizeDistanceLine(null);
        }

        private void TryBindToBuildingInstance(PCBuildingDeconstructViewModel model)
        {
            // Unbinding first stops repeated Set calls from stacking hover handlers on the button.
            if (BuildingInstance != null)
                UnbindFromBuildingInstance();

            Model = model;
            BuildingInstance = Model.BuildingInstance;
            
            if (DemountButton)
            {
                DemountButton.OnPointerEnterAction += OnDemountButtonPointerEnterAction;
                DemountButton.OnPointerExitAction += OnButtonPointerExitAction;
            }
        }

        private void UnbindFromBuildingInstance()
        {
            // Handlers are removed even when no building is bound, since Set adds them on every
            // bind.
            if (DemountButton != null)
            {
                DemountButton.OnPointerEnterAction -= OnDemountButtonPointerEnterAction;
                DemountButton.OnPointerExitAction -= OnButtonPointerExitAction;
            }

            if (BuildingInstance == null) return;
            
            BuildingInstance = null;
            Model = null;
        }

        protected override void OnDisable()
        {
            UnbindFromBuildingInstance();
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            UnbindFromBuildingInstance();
            base.OnDestroy();
        }
    }
}
