using UnityEngine.Events;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the tech tree window; tells the window's animations when a category is shown.
    /// </summary>
    public class PCTechTreeWindowViewModel : MVVMGenericDefaultViewModel<PCTechTreeWindowModel>
    {
        public UnityEvent<PCTechTreeWindowModel.ECategoryActiveMode> EventCategoryActivated = new UnityEvent<PCTechTreeWindowModel.ECategoryActiveMode>();

        /// <summary>
        /// The window model; one is made the first time it is asked for when none was set.
        /// </summary>
        public PCTechTreeWindowModel TechTreeWindowModel
        {
            get
            {
                if (Model == null)
                {
                    Set(new PCTechTreeWindowModel());
                }
                return Model;
            }
        }

        public bool IsAnyCategoryActive => Model != null && Model.ActiveCategory;

        public override void Set(PCTechTreeWindowModel model)
        {
            if (Model != null)
            {
                Model.EventCategoryActivated -= OnCategoryActivated;
            }
            if (model != null)
            {
                model.EventCategoryActivated += OnCategoryActivated;
            }
            base.Set(model);
        }

        private void OnCategoryActivated(PCTechTreeWindowModel.ECategoryActiveMode mode)
        {
            Refresh();
            EventCategoryActivated.Invoke(mode);
        }
    }
}
