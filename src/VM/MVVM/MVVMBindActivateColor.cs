/*
 * Binds a boolean view-model property to a color: ActiveColor when true, DisabledColor when false.
 * The color is written by reflection onto the bound view component property, after
 * Convert.ChangeType to that property's type.
 */
using System;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;

namespace VM.MVVM
{
    public class MVVMBindActivateColor : MVVMBindColor
    {
        [SerializeField] private Color ActiveColor = Color.white;
        [SerializeField] private Color DisabledColor = Color.grey;

        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) => propertyInfo.PropertyType == typeof(bool);
        /// <summary>
        /// Validation always passes, so a property of any type can be bound.
        /// </summary>
        protected override bool ValidateViewModelProperty(Tuple<Component, string> tuple, ref string errorMessage, ref InfoMessageType? messageType) => true;
        protected override void OnViewModelChanged() => ViewComponentPropertyInfo.SetValue(ViewComponent, Convert.ChangeType((bool) ViewModelPropertyInfo.GetValue(ViewModel) ? ActiveColor : DisabledColor, ViewComponentPropertyInfo.PropertyType));
    }
}
