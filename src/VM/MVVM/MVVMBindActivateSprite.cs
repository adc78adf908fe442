/*
 * Binds a boolean view-model property to a sprite: ActiveSprite when true, DisabledSprite when
 * false. The sprite is written by reflection onto the bound view component property, converted to
 * that property's type.
 */
using System;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace VM.MVVM
{
    public class MVVMBindActivateSprite : MVVMBindSprite
    {
        [SerializeField] private Sprite ActiveSprite;
        [SerializeField] private Sprite DisabledSprite;

        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) => propertyInfo.PropertyType == typeof(bool);
        /// <summary>
        /// Always accepts, so no extra check runs on the view model property.
        /// </summary>
        protected override bool ValidateViewModelProperty(Tuple<Component, string> tuple, ref string errorMessage, ref InfoMessageType? messageType) => true;
        protected override void OnViewModelChanged() => ViewComponentPropertyInfo.SetValue(ViewComponent, Convert.ChangeType((bool) ViewModelPropertyInfo.GetValue(ViewModel) ? ActiveSprite : DisabledSprite, ViewComponentPropertyInfo.PropertyType));
    }
}
