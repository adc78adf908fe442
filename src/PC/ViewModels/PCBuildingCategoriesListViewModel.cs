using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// The categories the display mode shows: the building categories, or the roads category.
        /// </summary>
        [MVVMBiding] public IEnumerable<PCBuldingsCategoryModel> ShownCategories =>
            Model?.Where(category => category.IsRoadCategory == (CategoryDisplayMode == ECategoryDisplayMode.Roads)).ToList();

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
