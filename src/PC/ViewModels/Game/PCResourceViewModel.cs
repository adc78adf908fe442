using PC.UI;
using UnityEngine;
using VM;
using VM.MVVM;

namespace PC.ViewModels.Game
{
    /// <summary>
    /// View model of one resource on the resource and time bar: its amount, kept up to date, and
    /// its tooltip's content set to it.
    /// </summary>
    public class PCResourceViewModel : MVVMGenericDefaultViewModel<PCResource>
    {
        [SerializeField] private VMFixedTooltip Tooltip;

        [MVVMBiding] public string Amount => Model ? Model.Amount.ToString() : string.Empty;

        public override void Set(PCResource model)
        {
            if (Model)
            {
                Model.ValueChanged -= OnValueChanged;
            }
            if (model)
            {
                model.ValueChanged += OnValueChanged;
            }
            base.Set(model);
            Tooltip.Content<PCUITooltipContentResource>().Setup(model);
        }

        private void OnValueChanged(PCResource resource)
        {
            Refresh();
        }

        private void OnDestroy()
        {
            if (Model)
            {
                Model.ValueChanged -= OnValueChanged;
            }
        }
    }
}
