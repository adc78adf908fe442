using System;
using System.Linq;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;

namespace VM.MVVM
{
    /// <summary>
    /// A binding that writes the view model's value into a property of a view component (a
    /// graphic's colour, an image's sprite, a label's text, a view's list...).
    /// </summary>
    public class MVVMBindViewProperty : MVVMBindAbstract
    {
        [SerializeField] private Component ViewComponentField;
        [SerializeField] private string ViewComponentProperty;

        protected Component ViewComponent => ViewComponentField;

        /// <summary>
        /// Any property suits, as long as the view component's property takes its values.
        /// </summary>
        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) => true;

        protected PropertyInfo ViewComponentPropertyInfo =>
            ViewComponentField && !string.IsNullOrEmpty(ViewComponentProperty)
                ? ViewComponentField.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(p => p.Name == ViewComponentProperty && p.CanWrite)
                : null;

        /// <summary>
        /// Besides the view model's property, the view component's property must exist and take
        /// the view model's values.
        /// </summary>
        protected override bool ValidateViewModelProperty(Tuple<Component, string> tuple, ref string errorMessage, ref InfoMessageType? messageType)
        {
            if (!base.ValidateViewModelProperty(tuple, ref errorMessage, ref messageType))
            {
                return false;
            }
            var viewProperty = ViewComponentPropertyInfo;
            var modelProperty = tuple.Item1.GetType().GetProperties().First(p => p.Name == tuple.Item2);
            if (viewProperty == null || !viewProperty.PropertyType.IsAssignableFrom(modelProperty.PropertyType))
            {
                errorMessage = $"'{ViewComponentField}' has no writable property '{ViewComponentProperty}' that takes a {modelProperty.PropertyType.Name}.";
                messageType = InfoMessageType.Error;
                return false;
            }
            return true;
        }

        protected override void OnViewModelChanged()
        {
            ViewComponentPropertyInfo.SetValue(ViewComponent, ViewModelPropertyInfo.GetValue(ViewModel));
        }
    }
}
