using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// Whether the buildings part is open.
        /// </summary>
        [MVVMBiding] public bool BuildingsToolbarEnabled => Model != null && Model.BuildingsToolbarEnabled;

        /// <summary>
        /// Whether the buildings part can be opened: a storage stands.
        /// </summary>
        [MVVMBiding] public bool BuildingsToolbarInteractable => Model != null && Model.BuildingsToolbarInteractable;

        /// <summary>
        /// The items of the chosen category that can be built.
        /// </summary>
        [MVVMBiding] public IEnumerable<PCBuldingToolbarItemModel> UnlockedBuildings => Model?.BuildingsList.Where(item => item.IsUnlocked).ToList();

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
