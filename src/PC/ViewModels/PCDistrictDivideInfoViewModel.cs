/*
 * Hooks Refresh to the hint model's change event, moving the hook whenever a new model is set and
 * removing it on destroy.
 */
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of the district divide hint; its bindings follow every change of the hint.
    /// </summary>
    public class PCDistrictDivideInfoViewModel : MVVMGenericDefaultViewModel<PCDistrictDivideInfoModel>
    {
        /// <summary>
        /// With no model the hint reads as hidden.
        /// </summary>
        [MVVMBiding] public bool ShowInfoWindow => Model != null && Model.ShowInfoWindow;

        [MVVMBiding] public string InfoContent => Model?.InfoContent;

        public override void Set(PCDistrictDivideInfoModel model)
        {
            // Detaching the previous model first keeps a replaced hint from still refreshing these
            // bindings.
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
