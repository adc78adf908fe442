using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VM.MVVM
{
    /// <summary>
    /// A tooltip whose text comes from the view model: it puts the bound text into its
    /// <see cref="VMFixedTooltip"/> and opens that tooltip while the pointer is on this element and
    /// this component is enabled.
    /// </summary>
    public class MVVMBindFixedTooltip : MVVMBindAbstract, IFixedTooltip, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private VMFixedTooltip Tooltip;

        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) => propertyInfo.PropertyType == typeof(string);

        protected override void OnViewModelChanged()
        {
            Tooltip.SetText((string)ViewModelPropertyInfo.GetValue(ViewModel));
            Tooltip.SetTextInGame();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Tooltip.OnPointerEnter(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Tooltip.OnPointerExit(eventData);
        }

        /// <summary>
        /// Shows the tooltip from code (see <see cref="VMFixedTooltip.ShowTooltip"/>).
        /// </summary>
        public void ShowTooltip()
        {
            Tooltip.ShowTooltip();
        }

        public void Hide()
        {
            Tooltip.HideTooltip();
        }

        /// <summary>
        /// Hides the tooltip if it is shown.
        /// </summary>
        public void TryHideTooltip()
        {
            if (Tooltip && Tooltip.IsShown)
            {
                Tooltip.HideTooltip();
            }
        }

        public void SetTooltipVisibility(bool visible)
        {
            Tooltip.SetTooltipVisibility(visible);
        }
    }
}
