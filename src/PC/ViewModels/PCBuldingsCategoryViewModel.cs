using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;

namespace PC.ViewModels
{
    /// <summary>
    /// View model of one category of the buildings toolbar: its name, whether it is unlocked, and
    /// its toggle, which switches on when the toolbar asks for the category.
    /// </summary>
    public class PCBuldingsCategoryViewModel : MVVMGenericDefaultViewModel<PCBuldingsCategoryModel>
    {
        [SerializeField] private Toggle Toggle;

        [MVVMBiding] public string Name => Model?.CategoryName;

        [MVVMBiding] public bool IsUnlocked => Model != null && Model.IsUnlocked;

        public override void Set(PCBuldingsCategoryModel model)
        {
            Unbind();
            base.Set(model);
            model.EventModelChanged += OnModelChanged;
            model.EventForceToggleCategory += ForceToggle;
        }

        private void Unbind()
        {
            if (Model != null)
            {
                Model.EventModelChanged -= OnModelChanged;
                Model.EventForceToggleCategory -= ForceToggle;
            }
        }

        private void OnModelChanged(PCBuldingsCategoryModel category)
        {
            Refresh();
        }

        private void ForceToggle()
        {
            Toggle.isOn = true;
        }

        private void OnDestroy()
        {
            Unbind();
        }
    }
}
