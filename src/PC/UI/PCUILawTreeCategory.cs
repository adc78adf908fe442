/*
 * Law tree category header that keeps its law category data and configures the base category from
 * it. SetupFromCategoryData stores the data and passes its translated name, color and background
 * image to Setup. OnEnable hands the stored data to the view model whenever both are present.
 */
using PC.Extensions;
using PC.Laws;
using PC.ViewModels;
using UnityEngine;
using VM.MVVM;

namespace PC.UI
{
    public class PCUILawTreeCategory : PCUITreeCategory
    {
        /// <summary>
        /// Serialized but hidden from the inspector, so the data stored at setup stays with the
        /// object.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private PCLawManager.CategoryData CategoryData;
        [SerializeField]
        private PCLawTreeCategoryViewModel CategoryViewModel;

        public void SetupFromCategoryData(string dataID, PCLawManager.CategoryData categoryData)
        {
            CategoryData = categoryData;

            Setup(
                dataID, 
                categoryData.LocalizationKey.GetTranslationFromId(), 
                categoryData.Color, 
                categoryData.BackgroundImage
            );
        }        

        private void OnEnable()
        {
            if (CategoryViewModel && CategoryData != null)
            {
                CategoryViewModel.Set(CategoryData);
            }
        }
    }
}
