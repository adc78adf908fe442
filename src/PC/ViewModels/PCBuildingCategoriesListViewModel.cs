using System.Collections.Generic;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the buildings toolbar's categories, shown either as the list of building
    /// categories or as the roads category.
    /// </summary>
    public class PCBuildingCategoriesListViewModel : MVVMGenericDefaultViewModel<List<PCBuldingsCategoryModel>>
    {
        public enum ECategoryDisplayMode
        {
            CategoriesFromList,
            Roads
        }

        private ECategoryDisplayMode _CategoryDisplayMode;

        /// <summary>
        /// The list it was set with, so categories added to it later are shown too.
        /// </summary>
        public List<PCBuldingsCategoryModel> CategoriesList => Model;

        public ECategoryDisplayMode CategoryDisplayMode
        {
            get => _CategoryDisplayMode;
            set
            {
                _CategoryDisplayMode = value;
                Refresh();
            }
        }
    }
}
