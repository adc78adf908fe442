using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of a "new item" marker on the toolbar: shown while a category of its kind (the
    /// roads category or the building categories) holds an item new to the player.
    /// </summary>
    public class PCBuldingsNewItemIndicatorViewModel : MVVMGenericDefaultViewModel<List<PCBuldingsCategoryModel>>
    {
        [SerializeField] private bool ForRoadCategory;

        [MVVMBiding] public bool HasNewItems => Model != null && Model.Any(category => category.IsRoadCategory == ForRoadCategory && category.HasNewItems);

        public override void Set(List<PCBuldingsCategoryModel> model)
        {
            Bind(Model, false);
            Bind(model, true);
            base.Set(model);
        }

        private void Bind(List<PCBuldingsCategoryModel> categories, bool bind)
        {
            if (categories == null)
            {
                return;
            }
            foreach (var category in categories)
            {
                category.EventModelChanged -= OnCategoryChanged;
                if (bind)
                {
                    category.EventModelChanged += OnCategoryChanged;
                }
            }
        }

        private void OnCategoryChanged(PCBuldingsCategoryModel category)
        {
            NotifyPropertyChanged(nameof(HasNewItems));
        }

        private void OnDestroy()
        {
            Bind(Model, false);
        }
    }
}
