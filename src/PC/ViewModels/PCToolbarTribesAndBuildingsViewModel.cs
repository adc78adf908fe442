using PC.Logistics;
using UnityEngine;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the bottom toolbar; its bindings follow every change of the toolbar model. It
    /// also holds the road built from the roads category and that category's name key.
    /// </summary>
    public class PCToolbarTribesAndBuildingsViewModel : MVVMGenericDefaultViewModel<PCToolbarTribesAndBuildingsModel>
    {
        [field: SerializeField] public string CategoryNameKeyForRoads { get; private set; }

        [field: SerializeField] public PCLogisticRoad LogisticRoadToBuild { get; private set; }

        public override void Set(PCToolbarTribesAndBuildingsModel model)
        {
            if (Model != null)
            {
                Model.EventModelChanged -= Refresh;
            }
            if (model != null)
            {
                model.EventModelChanged += Refresh;
            }
            base.Set(model);
        }

        private void OnDestroy()
        {
            if (Model != null)
            {
                Model.EventModelChanged -= Refresh;
            }
        }
    }
}
