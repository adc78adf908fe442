using System;
using System.Collections.Generic;

namespace PC.ViewModels
{
    /// <summary>
    /// State of the bottom toolbar: which of its tribes and buildings parts is shown, whether the
    /// buildings part can be used (a storage exists) and the category chosen in it. Raises
    /// <see cref="EventModelChanged"/> when any of it changes.
    /// </summary>
    public class PCToolbarTribesAndBuildingsModel
    {
        private bool _TribesToolbarEnabled;
        private bool _BuildingsToolbarEnabled;
        private bool _BuildingsToolbarInteractable = true;
        private bool _AnyStorageAvailable = true;
        private PCBuldingsCategoryModel _SelectedCategory;

        public event Action EventModelChanged;

        public bool TribesToolbarEnabled
        {
            get => _TribesToolbarEnabled;
            set => SetValue(ref _TribesToolbarEnabled, value);
        }

        public bool BuildingsToolbarEnabled
        {
            get => _BuildingsToolbarEnabled;
            set => SetValue(ref _BuildingsToolbarEnabled, value);
        }

        public bool BuildingsToolbarInteractable
        {
            get => _BuildingsToolbarInteractable;
            set => SetValue(ref _BuildingsToolbarInteractable, value);
        }

        public bool AnyStorageAvailable
        {
            get => _AnyStorageAvailable;
            set => SetValue(ref _AnyStorageAvailable, value);
        }

        public PCBuldingsCategoryModel SelectedCategory
        {
            get => _SelectedCategory;
            set
            {
                _SelectedCategory = value;
                EventModelChanged?.Invoke();
            }
        }

        /// <summary>
        /// The items of the chosen category.
        /// </summary>
        public List<PCBuldingToolbarItemModel> BuildingsList => SelectedCategory != null ? SelectedCategory.BuildingsInCategory : new List<PCBuldingToolbarItemModel>();

        private void SetValue(ref bool field, bool value)
        {
            field = value;
            EventModelChanged?.Invoke();
        }
    }
}
